// Stand-in for the Direct3D interop component (SilverlightDirect3DInterop1Comp), the native
// renderer that draws the thermal stress app's GPU boxes. A renderer is not rebuilt: this keeps the
// sizes that the page sets and hands out no content provider, so the drawing surfaces stay empty.
using Windows.Foundation;

namespace SilverlightDirect3DInterop1Comp
{
    public sealed class Direct3DInterop
    {
        public Size WindowBounds { get; set; }
        public Size NativeResolution { get; set; }
        public Size RenderResolution { get; set; }

        public object CreateContentProvider()
        {
            return null;
        }
    }
}
