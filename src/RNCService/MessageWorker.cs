namespace RNCService;

/// <summary>
/// Builds the messages sent to the remote network server and applies the lines it sends back.
/// </summary>
public class MessageWorker
{
    private static readonly string Version = typeof(MessageWorker).Assembly.GetName().Version?.ToString() ?? "";

    public string MakeHelloMsg()
    {
        return $"HELLO {Program.rncTicketId} {Program.rncMachineName} {Version}";
    }

    public string MakeTargetlistMsg()
    {
        return "TARGETLIST";
    }

    /// <summary>
    /// "IP address" sets this member's address; "TARGETLIST list" replaces the member list and
    /// hands it to the running dashboard. Other lines are ignored.
    /// </summary>
    public void HandleMessage(string line)
    {
        if (line.StartsWith("IP "))
        {
            Program.rncLocalIp = line.Substring(3).Trim();
        }
        else if (line.StartsWith("TARGETLIST "))
        {
            string list = line.Substring("TARGETLIST ".Length).Trim();
            Program.g_targetlist = list;
            Program.webServer?.UpdateTargetList(list);
        }
    }
}
