namespace LorlaLor.Drawing.RenderSystem.Vertex
{
    /// <summary>
    /// The elements a vertex type holds.
    /// </summary>
    [System.Flags]
    public enum VertexFlags
    {
        Position = 1,
        Normal = 2,
        Color = 4,
        Texture = 8
    }

    /// <summary>
    /// A vertex layout: which elements it holds and where each starts, in bytes.
    /// </summary>
    public interface IVertex
    {
        VertexFlags Flags { get; }
        int GetElementOffset(VertexFlags element);
    }
}
