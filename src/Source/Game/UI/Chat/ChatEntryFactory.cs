/*
 * Pool factory for chat entries. After the base pool initialises, it marks each object in _objects
 * so that it survives scene loads.
 */
using UnityEngine;
using SBM.DependencyInjection.Factories;

namespace Source.Game.UI.Chat
{
    public sealed class ChatEntryFactory : MonoFactory<ChatEntry>
    {
        public ChatEntryFactory(ChatEntry entry, int defaultSize) : base(entry, defaultSize)
        {

        }

        public override void Initialize()
        {
            base.Initialize();

            foreach (ChatEntry entry in _objects)
            {
                GameObject.DontDestroyOnLoad(entry.gameObject);
            }
        }
    }
}
