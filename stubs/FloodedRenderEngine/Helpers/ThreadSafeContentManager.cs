// Stands in for the maker's render engine (namespace FloodedRenderEngine.Helpers): a content
// manager that the game's loader threads can share.
using System;
using Microsoft.Xna.Framework.Content;

namespace FloodedRenderEngine.Helpers
{
    public class ThreadSafeContentManager : ContentManager
    {
        private readonly object loadLock = new object();

        public ThreadSafeContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }

        /// <summary>
        /// One load at a time, since the loaded-asset cache is not thread-safe.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            lock (loadLock)
            {
                return base.Load<T>(assetName);
            }
        }
    }
}
