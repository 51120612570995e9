/*
 * Exposes four read-only Transform handles on a pawn: hips, two props, backpack.
 */
using UnityEngine;

namespace Source.Game.Objects.Pawns.View
{
    public interface IPawnBones
    {
        Transform Hips { get; }
        Transform Prop1 { get; }
        Transform Prop2 { get; }
        Transform Backpack { get; }
    }
}
