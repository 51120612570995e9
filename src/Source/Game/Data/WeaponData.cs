using NorviRio.Core;
using Source.Core.Audio;
using Source.Game.Graphics;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Game.Data
{
    /// <summary>
    /// Bundles an effect's audio, emitters and light under one ID. Members are get-only here, so
    /// consumers can't change them through this interface.
    /// </summary>
    public interface IVisualEffectData
    {
        /// <summary>
        /// representative ID of the visual effect 
        /// </summary>
        int ID { get; }

        /// <summary>
        /// If true, the visual explosion will continue to execute and generate vfx/audio, 
        /// until you send over a GameObject despawn packet and shut it off
        /// </summary>
        bool Looping { get; }

        /// <summary>
        /// name of the visual effect
        /// </summary>
        string Name { get; }

        /// <summary>
        /// audio event when processed, 
        /// Literal audio clip name split by comma to cycle through options when spawning -  i.e. ClipA, ClipB, ClipC
        /// </summary>
        AudioEvent AudioEvent { get; }

        /// <summary>
        /// list of Prefabs to spawn for dynamic impact effects, 
        /// typically include particle system emitters that are planar to a given surface normal 
        /// </summary>
        List<SubEmitterData> Emitters { get; }

        /// <summary>
        /// a dynamic GameObject-based Point light which should apply intensity, color, and range modifications 
        /// </summary>
        AnimatedPointLight ExplosionLight { get; }

    }
}
