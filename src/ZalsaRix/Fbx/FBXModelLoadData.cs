/*
 * Carries one cache-load job's outcome, model and paths back to the coroutine.
 */
namespace ZalsaRix.Fbx {
    public class FBXModelLoadData {
        public enum Result { success, tc3dold, error }

        public FBXModel model;
        public Result result;

        public string fbxPath;
        public string modelPath;
    }
}
