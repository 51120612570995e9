/*
 * Serializable read-only value that groups a simulation enable flag with latency, latency
 * variance, packet loss and packet duplication settings. Only Unity serialization assigns the
 * private fields.
 */
using System;
using UnityEngine;

namespace Source.Core.NeonService;

[Serializable]
public struct NetworkSimSettings
{
    [SerializeField] private bool _enabled;
    [SerializeField] private int _baseLatency;
    [SerializeField] private int _latencyVariance;
    /// <summary>
    /// Range only limits the inspector slider to 0 through 100; the properties return the stored
    /// int unchanged.
    /// </summary>
    [Range(0, 100)]
    [SerializeField] private int _packetLoss;
    [Range(0, 100)]
    [SerializeField] private int _packetDuplication;

    public bool Enabled => _enabled;
    public int BaseLatency => _baseLatency;
    public int LatencyVariance => _latencyVariance;
    public int PacketLoss => _packetLoss;
    public int PacketDuplication => _packetDuplication;
}
