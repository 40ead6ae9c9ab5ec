// Stands in for the maker's render engine (namespace FloodedRenderEngine.Serialization): the scene
// loader. The engine's scene file is not written, so nothing is read; the scene makes a plain
// template for each name the game asks for.

namespace FloodedRenderEngine.Serialization
{
    public static class SceneSerializer
    {
        public static void DeSerializeScene(string path, FloodedScene scene)
        {
        }
    }
}
