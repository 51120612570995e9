// Stand-in for the Neon engine's console command system (Neon.Core.Server.CommandSystem): the
// [Command] attribute on a method that GameEngine.BindCommands binds, and where it may run.
using System;

namespace Neon.Core.Server.CommandSystem
{
    public enum CommandContext
    {
        Server,
        Client,
        Any,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute(string name, CommandContext context)
        {
            Name = name;
            Context = context;
        }

        public string Name { get; }
        public CommandContext Context { get; }
    }
}
