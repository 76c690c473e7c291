// Stand-in for the maker's 3D-PDF writer (elbenor.pdf3d.wrapper.Tag3d): not the maker's code, written from the callers in 012.
namespace elbenor.pdf3d.wrapper
{
    /// <summary>
    /// A text label in the 3D model, with a leader from the labelled point to the text.
    /// </summary>
    public class Tag3d
    {
        public string Id { get; private set; }
        public string Text { get; private set; }
        public float Scale { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public Point3d LeaderPoint { get; private set; }
        public Point3d TextPoint { get; private set; }

        public static Tag3d create(string id, string text, float scale, int width, int height, Point3d leaderPoint, Point3d textPoint)
        {
            return new Tag3d { Id = id, Text = text, Scale = scale, Width = width, Height = height, LeaderPoint = leaderPoint, TextPoint = textPoint };
        }
    }
}
