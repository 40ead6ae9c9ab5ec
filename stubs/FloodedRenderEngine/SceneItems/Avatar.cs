// Stands in for the maker's render engine (namespace FloodedRenderEngine.SceneItems): a plain
// avatar with no avatar service behind it, so it loads at once and has no texture to show.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine.SceneItems
{
    public enum AvatarAnimationType
    {
    }

    public class Avatar
    {
        private int queuedAnimations;

        public Avatar(PlayerIndex playerIndex, Point renderSize, bool flag)
        {
        }

        public bool IsLoadComplete { get; private set; }

        public bool NeedsNewAvatar { get; private set; }

        public float EnterAlpha { get; private set; } = 1f;

        public Vector2 Scale { get; set; } = Vector2.One;

        public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
        {
            IsLoadComplete = true;
        }

        public void BeginGetAvatarDescription(bool flag)
        {
            NeedsNewAvatar = false;
        }

        public void RemoveAvatarDescription()
        {
        }

        public void Update(float elapsedTime)
        {
            queuedAnimations = 0;
        }

        public void Render()
        {
        }

        public int CountQueuedAnimations()
        {
            return queuedAnimations;
        }

        public void CueueAnimation(AvatarAnimationType animation)
        {
            queuedAnimations++;
        }

        public Vector3 GetBonePosition(int boneIndex)
        {
            return Vector3.Zero;
        }

        /// <summary>
        /// No avatar is rendered, so there is no texture.
        /// </summary>
        public Texture2D GetTexture()
        {
            return null;
        }
    }
}
