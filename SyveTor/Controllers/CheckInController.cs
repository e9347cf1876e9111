/*
 * Records a check-in or check-out from a scanned code. The code's prefix decides how it resolves
 * to a badge id and an attendee, and the requested direction is then settled, with a toggle
 * depending on the attendee's current status. BookingService writes the booking. Failures reported
 * in the booking result become 400 with the attendee's name and each failure message, and thrown
 * exceptions go through ExceptionResult.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Services;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Controllers;

[Route("api/[controller]")]
[ApiController]
[Authorize(AuthenticationSchemes = "Bearer")]
public class CheckInController : ApiControllerBase
{
    private readonly InvitationService _invitationService;
    private readonly AttendeeRepository _attendeeRepository;
    private readonly BadgeService _badgeService;
    private readonly BookingService _bookingService;

    public CheckInController(InvitationService invitationService, IDbContextFactory<ApplicationDbContext> contextFactory, BadgeService badgeService, BookingService bookingService)
    {
        _invitationService = invitationService;
        _badgeService = badgeService;
        _bookingService = bookingService;
        _attendeeRepository = new AttendeeRepository(contextFactory);
    }

    private ApiResponse CreateErrorResponse(string message)
    {
        // ErrorMessages = {message} is a collection initializer, so it adds to the list the
        // ApiResponse already holds instead of assigning a new one.
        return new ApiResponse(){
            Success = false,
                ErrorMessages = {message}
        };
    }

    [HttpPost]
    public async Task<IActionResult> CreateCheckInEntry(ExternalCheckInDto data)
    {
        if (string.IsNullOrWhiteSpace(data.ExternalBadgeRef))
        {
            return BadRequest(CreateErrorResponse("The scanned code cannot be empty"));
        }

        try
        {
            int badgeId;
            Attendee attendee;
            // 'INV:' codes resolve through the invitation to the attendee for that person and
            // event, and a badge is ensured for that attendee. 'BDG:' codes are looked up as badge
            // numbers and anything else as an external number, with the attendee then loaded by
            // badge id.
            if (data.ExternalBadgeRef.StartsWith("INV:"))
            {
                var invitation = await _invitationService.LoadAsync(data.ExternalBadgeRef);
                if (invitation is null)
                {
                    return BadRequest(CreateErrorResponse("The scanned invitation code does not exist"));
                }

                attendee = await _attendeeRepository.LoadAsync(invitation.PersonId, invitation.EventId);
                badgeId = await _badgeService.EnsureBadgeExists(attendee);
            }
            else
            {
                if (data.ExternalBadgeRef.StartsWith("BDG:"))
                {
                    badgeId = await _badgeService.GetIdByBadgeNoAsync(data.ExternalBadgeRef);
                }
                else
                {
                    badgeId = await _badgeService.GetIdByExtNoAsync(data.ExternalBadgeRef);
                }
                attendee = await _attendeeRepository.LoadByBadgeIdAsync(badgeId);
            }

            Direction direction;
            // Toggle picks Out for a Present attendee and In otherwise; any other value that is
            // not In also becomes Out.
            if (data.DirectionEx == DirectionExtended.Toggle)
            {
                direction = attendee.Status == AttendanceState.Present ? Direction.Out : Direction.In;
            }
            else
            {
                direction = data.DirectionEx == DirectionExtended.In ? Direction.In : Direction.Out;
            }
            
            var result = await _bookingService.CreateBookingAsync(badgeId, data.LocationId, direction);

            if (!result.IsSuccess)
            {
                var response = new ApiResponse<ExternalCheckInDto>()
                {
                    Data = data,
                    Success = false
                };
                // The name with a trailing colon goes in as its own first entry, followed by one
                // entry per failed item.
                response.ErrorMessages.Add(attendee.FullName + ": ");
                response.ErrorMessages.AddRange(result.GetFailed.Select(p => p.Message));

                return BadRequest(response);
            }

            // The label comes from the status loaded before the booking, so an attendee who was
            // Present is reported with 'Checkout'.
            return Ok(new ApiResponse()
            {
                Message = attendee.FullName + ": " + (attendee.Status == AttendanceState.Present ? "Checkout" : "Checkin"),
                Success = true,
            });
        }
        catch (Exception exception)
        {
            return ExceptionResult(exception);
        }
    }
}
