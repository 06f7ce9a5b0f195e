namespace PointsLib.Filtering
{
    using System;

    /// <summary>
    /// A filter on points of type T, made from text by Filters.CreateFromString.
    /// </summary>
    public interface IPointFilter<T>
    {
    }

    /// <summary>
    /// Which side of a threshold a filter keeps: Above (tag 0), Below (1) or StandardDev (2).
    /// </summary>
    [Serializable]
    public sealed class FilterSelection
    {
        public static class Tags
        {
            public const int Above = 0;
            public const int Below = 1;
            public const int StandardDev = 2;
        }

        private FilterSelection(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static FilterSelection Above { get; } = new FilterSelection(Tags.Above);

        public static FilterSelection Below { get; } = new FilterSelection(Tags.Below);

        public static FilterSelection StandardDev { get; } = new FilterSelection(Tags.StandardDev);
    }
}
