using System.Reflection;
using SE_Visit.SALTO;
using SyveTor.Stubs;
using Xunit;

namespace SyveTor.Tests.Salto;

/// <summary>The access-control client (SE_Visit.SALTO) against the in-process server stand-in on a free loopback port.</summary>
public class SaltoClientTests : IDisposable
{
    /// <summary>
    /// With 3 users per page, listing 7 users takes three pages (3 + 3 + 1).
    /// </summary>
    private readonly SaltoServer _server = new() { PageSize = 3 };

    /// <summary>
    /// Port 0 lets the server pick a free port; the client is built with _server.Port.
    /// </summary>
    public SaltoClientTests() => _server.Start(0);

    public void Dispose() => _server.Stop();

    private SE_Visit.SALTO.Salto Client(bool licensed)
    {
        var salto = new SE_Visit.SALTO.Salto("any-code", "127.0.0.1", _server.Port);
        // The client's licence check always refuses; only this test's own call puts the client past it.
        if (licensed)
            typeof(SE_Visit.SALTO.Salto).GetField("m_IsLicensed", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(salto, true);
        return salto;
    }

    /// <summary>
    /// Any unknown operation name runs IsLicensed. "persons" counts as ok only when at least one
    /// user comes back.
    /// </summary>
    private static (bool Ok, string Res) Run(ISalto salto, string operation)
    {
        string res;
        var zone = new[] { new AccessPermission { Type = "Zone", ExtId = "Z1" } };
        bool ok = operation switch
        {
            "version" => salto.GetVersion(out res),
            "persons" => salto.GetPersons(out res).Count > 0,
            "update" => salto.UpdatePermissions(new SaltoUser { ExtUserId = "U1" }, zone, DateTime.Today, DateTime.Today, out res),
            "noid" => salto.UpdatePermissions(new SaltoUser(), zone, DateTime.Today, DateTime.Today, out res),
            "revoke" => salto.RevokePermissions("U1", out res),
            _ => salto.IsLicensed(out res),
        };
        return (ok, res);
    }

    [Theory]
    [InlineData("version"), InlineData("persons"), InlineData("update"), InlineData("revoke"), InlineData("licensed")]
    public void Refuses_every_operation_without_licence(string operation)
    {
        _server.AddUser("U1", "Ann", "Berg");
        // Every refused operation answers "NotLicensed", and the user must still have no rights.
        Assert.Equal((false, "NotLicensed"), Run(Client(false), operation));
        Assert.Empty(_server.Rights("U1"));
    }

    [Fact]
    public void Reads_the_server_version()
    {
        // The server reports its own assembly version.
        Assert.Equal((true, typeof(SaltoServer).Assembly.GetName().Version!.ToString()), Run(Client(true), "version"));
    }

    [Fact]
    public void Lists_users_across_pages()
    {
        for (int i = 1; i <= 7; i++)
            _server.AddUser("U" + i, "First" + i, "Last" + i, i == 2 ? "ROM2" : "", banned: i == 2);

        var persons = Client(true).GetPersons(out var res);

        // An empty result text means no error.
        Assert.Equal("", res);
        Assert.Equal(Enumerable.Range(1, 7).Select(i => "U" + i), persons.Keys.Order());
        Assert.Equal(("First2", "Last2", "ROM2", true), (persons["U2"].FirstName, persons["U2"].LastName, persons["U2"].RomCode, persons["U2"].IsBanned));
        Assert.Equal(("", false), (persons["U3"].RomCode, persons["U3"].IsBanned));
    }

    [Fact]
    public void Puts_permissions_replaces_them_and_revokes()
    {
        _server.AddUser("U1", "Ann", "Berg");
        var salto = Client(true);
        var all = new[] { ("Zone", "Z1"), ("Locker", "L1"), ("Group", "G1"), ("Door", "D1") }
            .Select(p => new AccessPermission { Type = p.Item1, ExtId = p.Item2 }).ToList();

        Assert.True(salto.UpdatePermissions(new SaltoUser { ExtUserId = "U1", FirstName = "Bea", LastName = "Cole" }, all,
            new DateTime(2024, 5, 1), new DateTime(2024, 5, 3), out var res), res);
        // Locker and Group end up as tgroups and locks. Door gives no right at all.
        Assert.Equal(new[] { "zones/Z1", "tgroups/L1", "locks/G1" }, _server.Rights("U1"));
        // The start and end are stored as dates without time.
        Assert.Equal(("2024-05-01", "2024-05-03"), (_server.Users["U1"].Element("pperrippa")!.Value, _server.Users["U1"].Element("pperrispa")!.Value));
        Assert.Equal("Cole", salto.GetPersons(out _)["U1"].LastName);

        // An empty list takes every right away.
        Assert.True(salto.UpdatePermissions(new SaltoUser { ExtUserId = "U1" }, new List<AccessPermission>(), DateTime.Today, DateTime.Today, out res), res);
        Assert.Empty(_server.Rights("U1"));

        // A MasterZone is stored as a zone, like Zone.
        Assert.True(salto.UpdatePermissions(new SaltoUser { ExtUserId = "U1" }, new[] { new AccessPermission { Type = "MasterZone", ExtId = "Z2" } },
            DateTime.Today, DateTime.Today, out res), res);
        Assert.Equal(new[] { "zones/Z2" }, _server.Rights("U1"));

        Assert.True(salto.RevokePermissions("U1", out res), res);
        Assert.Empty(_server.Rights("U1"));
        // Revoking removes the rights but keeps the name from the first update.
        Assert.Equal(("Bea", "Cole"), (salto.GetPersons(out _)["U1"].FirstName, salto.GetPersons(out _)["U1"].LastName));
    }

    [Theory]
    [InlineData("version", "Socket Error Connecting...")]
    [InlineData("persons", "HTTP-Error")]
    [InlineData("update", "Socket Error Connecting...")]
    [InlineData("revoke", "Socket Error Connecting...")]
    [InlineData("noid", "No ID given.")]
    public void Fails_with_the_clients_error_when_the_server_is_down(string operation, string error)
    {
        // The server is stopped before the call, so nothing listens on the port.
        _server.Stop();
        var (ok, res) = Run(Client(true), operation);
        Assert.False(ok);
        // "noid" fails with "No ID given." whether or not the server runs. Listing users reports
        // "HTTP-Error" rather than a socket error.
        Assert.Contains(error, res);
    }
}
