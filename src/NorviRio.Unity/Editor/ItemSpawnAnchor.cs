/*
 * Scene marker for an item spawn point: its inspector values are copied onto a
 * Core.ItemSpawnAnchor at export, and the gizmo colour shows which item type it spawns.
 */
using NorviRio.Core;
using UnityEngine;

namespace NorviRio.Unity.Editor;

public class ItemSpawnAnchor : SceneAnchorBase<Core.ItemSpawnAnchor>
{
    public SpawnItemType ItemType;
    public float MinInitialSpawnTime = 10f;
    public float MaxInitialSpawnTime = 10f;
    public float RespawnTime = 10f;

    public override Core.ItemSpawnAnchor CreateSceneAnchor()
    {
        // The base call fills in the position, name and Tag, and the item type and three timing
        // fields are added after it.
        Core.ItemSpawnAnchor anchor = base.CreateSceneAnchor();
        anchor.ItemType = ItemType;
        anchor.MinInitialSpawnTime = MinInitialSpawnTime;
        anchor.MaxInitialSpawnTime = MaxInitialSpawnTime;
        anchor.RespawnTime = RespawnTime;
        
        return anchor;
    }

    public void OnDrawGizmos()
    {
        // Item types not matched below stay white; DoubleDamage, for example, becomes orange (red
        // 1, green 0.5, blue 0).
        Color color = Color.white;

        if (ItemType == SpawnItemType.MediumHealth)
        {
            color = Color.red;
        }
        else if (ItemType == SpawnItemType.Shields)
        {
            color = Color.blue;
        }
        else if (ItemType == SpawnItemType.DoubleDamage)
        {
            color = new Color(1f, 0.5f, 0f);
        }
        else if (ItemType == SpawnItemType.Invisibility)
        {
            color = Color.magenta;
        }
        
        // The same colour is drawn twice, as a solid sphere at 0.75 alpha and then a fainter wire
        // outline at 0.5 alpha.
        color.a = 0.75f;
        Gizmos.color = color;
        Gizmos.DrawSphere(transform.position, 0.5f);

        color.a = 0.5f;
        Gizmos.color = color;
        Gizmos.DrawWireSphere(transform.position, 0.5f);
    }
}
