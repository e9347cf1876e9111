using Mapster;

namespace SyveTor.Shared.TransferObjects;
