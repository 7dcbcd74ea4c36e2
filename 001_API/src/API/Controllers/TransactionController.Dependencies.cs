using API.Data;

namespace API.Controllers;
public partial class TransactionController(ApplicationDbContext dbContext);
