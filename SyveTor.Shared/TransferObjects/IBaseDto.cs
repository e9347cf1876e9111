/*
 * Contract for DTOs exposing a read-only integer Id marked as key.
 */
using System.ComponentModel.DataAnnotations;

namespace SyveTor.Shared.TransferObjects;

public interface IBaseDto
{
    [Key]
    int Id { get; }
}
