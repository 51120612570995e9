/*
 * Signal carrying a DataReader.ReaderState value together with a DataReader, registered by
 * NeonServiceInstaller.
 */
using Neon.Core.IO;
using SBM.DependencyInjection.Signals;

namespace Source.Core.NeonService;

public class JoinedRoomSignal : Signal<DataReader.ReaderState, DataReader>
{
}
