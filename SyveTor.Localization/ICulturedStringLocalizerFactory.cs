/*
 * Factory contract that hands out localizers supporting explicit-culture lookups.
 */
using System;
using Microsoft.Extensions.Localization;

namespace SyveTor.Localization;

public interface ICulturedStringLocalizerFactory : IStringLocalizerFactory
{
    ICulturedStringLocalizer Create(Type resourceType);
}
