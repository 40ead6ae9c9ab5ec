// Stand-in for MonoGame's Android IResumeManager and ResumeManager, which DesktopGL lacks: the
// loading screen drawn while GPU resources reload after an Android app resumes. The desktop GL
// context is never lost, so nothing asks it to load or draw.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public interface IResumeManager
    {
    }

    public class ResumeManager : IResumeManager
    {
        public ResumeManager(IServiceProvider services, SpriteBatch spriteBatch, string resumeTextureName, float scale, float rotateSpeed)
        {
        }
    }
}
