/*
 * Dashboard figures: the total and reserved slot counts, plus how many times each named slot was
 * used.
 */
namespace API.Dtos;
public class SlotUsageDto
{
    public string SlotName { get; set; } = string.Empty;
    public int TimesUsed { get; set; }
}

public class DashboardStatsDto
{
    public int TotalSlots { get; set; }
    public int ReservedSlots { get; set; }
    public List<SlotUsageDto> SlotUsageStats { get; set; } = [];
}
