/*
 * Calls the dashboard's page generators and parsers inside the test process, without starting the
 * service, and checks their output with regular expressions. Several tests set static fields on
 * Program before generating a page, because the page reads that shared state. The checks cover:
 * every menu link has a section, member cards follow the target list, and configured text is
 * HTML-escaped. They also check that target-list text parses into entries and that the send-rate
 * history slides and averages as expected.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace RNCService.Tests;

/// <summary>The dashboard as HtmlPageGenerator builds it, and the rules the pages and APIs rest on.</summary>
public class PageAndRuleTests
{
    [Fact]
    public void Dashboard_HoldsASectionForEveryMenuLink()
    {
        string html = HtmlPageGenerator.Generate();

        // Each captured group is the anchor name of a nav-btn link. The section pattern then needs
        // non-space text after the opening tag, so an empty section fails.
        var links = Regex.Matches(html, @"<a href=""#([a-z]+)"" [^>]*class=""nav-btn").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(12, links.Count);
        foreach (string id in links)
        {
            Assert.Matches($@"<section id=""{id}"" class=""page-section""[^>]*>\s*\S", html);
        }
        Assert.Contains("updateActiveNav = function", html);
        Assert.Contains(BuildInfo.BuildTimestamp, html);
    }

    [Fact]
    public void NetworkCenter_ShowsACardPerMemberOrNotConnected()
    {
        // Two entries separated by "; " should give two cards. Each card's data-id comes from the
        // name and its data-ip from the text after IP:.
        Program.actualTargetlist = "1.0.0.0 Member alpha IP:10.238.0.1; 1.0.0.0 Member beta IP:10.238.0.2";
        string members = Pages.MembersPage.Generate();
        Assert.Contains("Connected", members);
        Assert.Equal(new[] { "alpha|10.238.0.1", "beta|10.238.0.2" },
                     Regex.Matches(members, @"data-id=""([^""]*)"" data-ip=""([^""]*)""").Select(m => m.Groups[1].Value + "|" + m.Groups[2].Value));

        Program.actualTargetlist = "?";
        members = Pages.MembersPage.Generate();
        Assert.Contains("Not connected", members);
        Assert.DoesNotContain("data-id=", members);
    }

    [Fact]
    public void ThisPc_NetworkMapCarriesTheGatewayAndTunnelAddress()
    {
        Program.rncServerAddress = "localhost";
        Program.rncLocalIp = "10.238.0.7";

        string page = Pages.MyComputerPage.Generate();

        Assert.Matches(@"<text[^>]*id=""label-A""[^>]*><tspan[^>]*>localhost</tspan><tspan[^>]*>127\.0\.0\.1</tspan></text>", page);
        Assert.Matches(@"<text[^>]*id=""label-E""[^>]*>10\.238\.0\.7</text>", page);
        // Five segments, AB through EF, each drawn as four lines, give the 20 expected matches.
        Assert.Equal(20, Regex.Matches(page, @"<line[^>]*id=""line-(AB|BC|CD|DE|EF)-[1-4]""").Count);
    }

    [Fact]
    public void Settings_ShowsConfiguredTextAsTextInElementsAndAttributes()
    {
        Program.rncMachineName = "pc<i>";
        Program.rncDescription = "Tom & <b>Jerry</b>";
        Program.rncTicketId = "ab\"c";
        Program.rncNetworkPassphrase = "p\"w&x";

        string page = Pages.SettingsPage.Generate();

        Assert.Contains("<div>pc&lt;i&gt;</div>", page);
        Assert.Contains("<div>Tom &amp; &lt;b&gt;Jerry&lt;/b&gt;</div>", page);
        // A quote inside a value attribute must become &quot;, because an unescaped quote would
        // end the attribute early.
        Assert.Contains("id=\"ticketIdValue\" type=\"password\" value=\"ab&quot;c\"", page);
        Assert.Contains("type=\"password\" value=\"p&quot;w&amp;x\"", page);
    }

    [Fact]
    public void ParseTargetList_ReadsEntriesAndFindsTheAddressInAnyPosition()
    {
        Assert.Empty(WebServerManager.ParseTargetList("?"));
        Assert.Empty(WebServerManager.ParseTargetList(""));

        var targets = JsonSerializer.SerializeToElement(
            WebServerManager.ParseTargetList("2.1 Gateway gw IP:10.238.0.1; 2.0 Member pc extra IP:10.238.0.9"));

        Assert.Equal(2, targets.GetArrayLength());
        Assert.Equal("Gateway", targets[0].GetProperty("role").GetString());
        Assert.Equal("gw", targets[0].GetProperty("id").GetString());
        Assert.Equal("10.238.0.1", targets[0].GetProperty("ip").GetString());
        Assert.Equal("10.238.0.9", targets[1].GetProperty("ip").GetString());
    }

    [Fact]
    public void NetworkStats_SlidesTheHistoryAndAveragesOnlyActiveSeconds()
    {
        long[] sent = NetworkStats.SendBytesPerSec;
        Array.Clear(sent);
        sent[59] = 600;
        sent[58] = 200;

        // Only seconds that carry bytes count toward the average: (600 + 200) / 2 gives 400, not
        // 800 / 60.
        Assert.Equal(400, NetworkStats.GetAverageSendRate());

        // Update is expected to move every sample one slot toward index 0, so 200 and 600 go from
        // 58 and 59 to 57 and 58, in the same 60-entry array.
        NetworkStats.Update();

        Assert.Equal(200, sent[57]);
        Assert.Equal(600, sent[58]);
        Assert.Equal(60, NetworkStats.SendBytesPerSec.Length);
    }
}
