
namespace SyveTor.Shared.TransferObjects;
