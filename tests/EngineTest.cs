using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenvelin.Tests
{
    /// <summary>Base of every test: a fresh engine stand-in, with its loop on the test's thread.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest() => EngineLoop.Reset();
        public virtual void Dispose() => EngineLoop.Reset();
    }
}
