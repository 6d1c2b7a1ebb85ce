/// <summary>
/// Holds one pictogram index set at construction, with no behaviour.
/// </summary>
public class Noun
{
    public int pictogramIndex;

    public Noun(int pictogramIndex)
    {
        this.pictogramIndex = pictogramIndex;
    }
}
