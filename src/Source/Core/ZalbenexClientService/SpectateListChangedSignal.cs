/*
 * Signal type whose payload is a List of string, passed by reference.
 */
using System.Collections.Generic;
using SBM.DependencyInjection.Signals;

namespace Source.Core.ZalbenexClientService;

public class SpectateListChangedSignal : Signal<List<string>>
{
}
