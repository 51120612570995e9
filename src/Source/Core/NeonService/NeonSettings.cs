/*
 * Editor-created asset holding the network protocol ID, the entity manifest references, two
 * network simulation configurations, debug flags and a base64 loopback key. Every property is
 * read-only except LogSnapshots, which can be toggled at runtime.
 */
using System;
using NeonUnityClient;
using UnityEngine;

namespace Source.Core.NeonService;

/// <summary>
/// CreateAssetMenu adds this asset type to the editor's Create menu with the default file name
/// NeonSettings.
/// </summary>
[CreateAssetMenu(fileName = "NeonSettings")]
public sealed class NeonSettings : ScriptableObject, ISerializationCallbackReceiver
{
    [SerializeField] private ulong _protocolID;
    [SerializeField] private TextAsset _entityManifestFile;
    [SerializeField] private EntityManifest _entityManifestAsset;

    [SerializeField] private NetworkSimSettings _clientNetworkSim;
    [SerializeField] private NetworkSimSettings _loopbackServerNetworSim;

    [SerializeField] private bool _logSnapshots;
    [SerializeField] private bool _drawClientDebugOverlay;
    [SerializeField] private bool _drawLoopbackServerDebugOverlay;
    
    [SerializeField] private string _loopbackPrivateKey = string.Empty;
    /// <summary>
    /// This field is not serialized; it is rebuilt from the base64 text in OnAfterDeserialize, so
    /// LoopbackPrivateKey reflects the asset only after Unity has deserialized it.
    /// </summary>
    private byte[] _loopbackPrivateBytes;

    public ulong ProtocolID => _protocolID;
    public byte[] LoopbackPrivateKey => _loopbackPrivateBytes;

    public TextAsset EntityManifestFile => _entityManifestFile;
    public EntityManifest EntityManifestAsset => _entityManifestAsset;
    
    public NetworkSimSettings ClientNetworkSim => _clientNetworkSim;
    public NetworkSimSettings LoopbackServerNetworkSim => _loopbackServerNetworSim;

    public bool LogSnapshots { get => _logSnapshots; set => _logSnapshots = value; }
    public bool DrawClientDebugOverlay => _drawClientDebugOverlay;
    public bool DrawLoopbackServerDebugOverlay => _drawLoopbackServerDebugOverlay;
    
    public void OnAfterDeserialize()
    {
        // Convert.FromBase64String throws a FormatException on text that is not valid base64, so a
        // malformed key fails while the asset loads.
        _loopbackPrivateBytes = Convert.FromBase64String(_loopbackPrivateKey);
    }

    /// <summary>
    /// Nothing needs writing back, because the byte array is derived and the string field stays the
    /// serialized source.
    /// </summary>
    public void OnBeforeSerialize()
    {
    }
}
