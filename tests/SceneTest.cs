using System;
using UnityEngine;
using Xunit;

// The stand-in engine keeps one scene in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts on an empty scene at time 0.</summary>
    public abstract class SceneTest : IDisposable
    {
        protected SceneTest() { EngineLoop.Reset(); }

        public void Dispose() { EngineLoop.Reset(); }
    }
}
