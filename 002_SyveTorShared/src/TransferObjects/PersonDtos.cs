using Mapster;
using SyveTor.Shared.Types;
using SalutationType=SyveTor.Shared.Types.SalutationType;

namespace SyveTor.Shared.TransferObjects;
