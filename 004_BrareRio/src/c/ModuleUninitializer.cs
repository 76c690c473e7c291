// C++/CLI runtime support of the decompiled glue (Module1): written from its callers.
using System;
using System.Collections.Generic;

namespace c
{
    /// <summary>Runs the handlers registered by the module (Module1.rd) when the application domain unloads or the process exits.</summary>
    internal sealed class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        private readonly List<EventHandler> m_handlers = new List<EventHandler>();

        private ModuleUninitializer()
        {
            AppDomain.CurrentDomain.DomainUnload += Run;
            AppDomain.CurrentDomain.ProcessExit += Run;
        }

        internal void AddHandler(EventHandler handler)
        {
            lock (m_handlers)
                m_handlers.Add(handler);
        }

        private void Run(object sender, EventArgs e)
        {
            EventHandler[] handlers;
            lock (m_handlers)
            {
                handlers = m_handlers.ToArray();
                m_handlers.Clear();
            }
            // Last registered first, as exit callbacks run.
            for (int i = handlers.Length - 1; i >= 0; i--)
                handlers[i](sender, e);
        }
    }
}
