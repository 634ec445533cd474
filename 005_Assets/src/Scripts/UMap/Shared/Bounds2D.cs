public enum PivotBoundsMode { pivot, bounds }
