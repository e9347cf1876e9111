using SyveTor.Shared.Types;
using PersonMergeMode=SyveTor.Shared.Types.PersonMergeMode;

namespace SyveTor.Shared.TransferObjects;
