/*
 * Wraps a Salto client behind IAccessPlugin, turning its bool-and-out-message calls into strings,
 * Results or thrown SaltoExceptions. The constructor fills in a default host and port, and every
 * method then uses that one client. ExportPermissions pushes the booked accesses to each badge in
 * turn, and GetPersons maps stored persons to DTOs.
 */
using System.Collections.Generic;
using System.Linq;
using SyveTor.SALTOPlugin;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Plugins;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;
using SE_Visit.SALTO;

namespace SyveTor.SALTOPlugin;

public class SaltoPlugin : IAccessPlugin
{
	private readonly bool _exportNames;

	private readonly Salto _salto;

	public SaltoPlugin(string activationCode, string host, int port, bool exportNames = false)
	{
		// A blank host falls back to loopback, and a port below 1 falls back to 7700.
		if (string.IsNullOrWhiteSpace(host))
		{
			host = "127.0.0.1";
		}
		if (port < 1)
		{
			port = 7700;
		}
		_exportNames = exportNames;
		_salto = new Salto(activationCode, host, port);
	}

	public string GetVersion()
	{
		_salto.GetVersion(out var res);
		// A null version string is returned as empty.
		return res ?? string.Empty;
	}

	public Result IsLicensed()
	{
		if (!_salto.IsLicensed(out var res))
		{
			return Result.Fail(res);
		}
		return Result.Success(res);
	}

	public string? GetSystemKey()
	{
		return _salto.GetSystemKey();
	}

	public bool IsConnected()
	{
		// Connection is judged by whether a version query succeeds; the version text is discarded.
		return _salto.GetVersion(out var _);
	}

	public int ExportPermissions(AddPermissionsDto data, bool exportOnBooking = false)
	{
		// With no accesses or no badges, nothing is sent and zero is returned.
		if (data.Accesses.Count < 1)
		{
			return 0;
		}
		if (data.BadgeReferences.Count < 1)
		{
			return 0;
		}
		// The permission list is built once and reused for every badge.
		ICollection<AccessPermission> accessPermissions = data.Accesses.Select((Access access) => new AccessPermission
		{
			Type = access.Flag,
			ExtId = access.RefNo
		}).ToList();
		int grantedCount = 0;
		foreach (BadgeReferenceDto badgeReference in data.BadgeReferences)
		{
			// With exportOnBooking set, only visitors marked Present are granted; others are
			// skipped and not counted.
			if (!exportOnBooking || badgeReference.Status == AttendanceState.Present)
			{
				SaltoUser saltoUser = new SaltoUser
				{
					ExtUserId = badgeReference.Reference
				};
				if (_exportNames)
				{
					saltoUser.FirstName = badgeReference.FirstName;
					saltoUser.LastName = badgeReference.LastName;
				}
				// A failure throws at once, so badges updated before it keep their permissions and
				// no count is returned.
				if (!_salto.UpdatePermissions(saltoUser, accessPermissions, data.StartDate, data.EndDate, out var res))
				{
					throw new SaltoException(res);
				}
				grantedCount++;
			}
		}
		return grantedCount;
	}

	public IEnumerable<PersonSaltoDto> GetPersons(out string? res, string attendeeFlag = "BES_")
	{
		IDictionary<string, SaltoPerson> persons = _salto.GetPersons(out res);
		IList<PersonSaltoDto> list = new List<PersonSaltoDto>();
		foreach (SaltoPerson value in persons.Values)
		{
			// OnlyAddBadge is true when the user id starts with the flag, e.g. "BES_42" with the
			// default flag.
			list.Add(new PersonSaltoDto
			{
				Title = value.Title,
				FirstName = value.FirstName,
				LastName = value.LastName,
				IsBlocked = value.IsBanned,
				ExternalPersonRef = value.ExtUserId,
				ExternalBadgeRef = value.RomCode,
				OnlyAddBadge = value.ExtUserId.StartsWith(attendeeFlag)
			});
		}
		return list;
	}

	public void RevokePermissions(string externalPersonRef)
	{
		if (!_salto.RevokePermissions(externalPersonRef, out var res))
		{
			throw new SaltoException(res);
		}
	}
}
