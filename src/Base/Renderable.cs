namespace LorlaLor.Drawing.RenderSystem
{
    /// <summary>
    /// Something drawn in a frame.
    /// </summary>
    public abstract class Renderable
    {
        public abstract void Render(RenderSystemDrawArgs drawArgs);
    }
}
