namespace API.Tablets;
// Registered by Program.cs; no job calls a member of it.
public class AgoraCommands
{
}
