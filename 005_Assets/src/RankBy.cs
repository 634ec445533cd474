// The order of a places search (Google Places rankby): declared nowhere in 005; its callers name it RankBy and LabelProminence.
public enum RankBy
{
    prominence,
    distance
}
