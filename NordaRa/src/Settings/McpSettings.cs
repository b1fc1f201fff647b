using System;

namespace NordaRa.Settings
{
    /// <summary>
    /// MCP block of SystemConfig.xml. The server is off unless switched on; McpAllowedDataClasses
    /// names the data classes it may serve. The limits are checked
    /// against their ranges by the MCP server controller.
    /// </summary>
    [Serializable()]
    public class McpSettings
    {
        public bool EnableMcpServer;
        public bool EnableMcpFirstCallBriefing = true;
        public bool EnableMcpServiceRegistration;
        public string McpAllowedDataClasses = "";
        public string McpServiceServerName = "openAnalyzerX";
        public string McpServicePipe = "oax-mcp-service";
        public int McpMaxSessions = 4;
        public int McpKeepAlivePingSeconds = 30;
        public int McpMaxMissedPings = 3;
    }
}
