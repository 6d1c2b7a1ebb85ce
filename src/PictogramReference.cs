/// <summary>
/// Stores a pictogram ID and resolves it through Data.pictograms, giving null when the ID is
/// absent.
/// </summary>
public class PictogramReference
{
    public int pictogramID;

    public PictogramReference(int pictogramID)
    {
        this.pictogramID = pictogramID;
    }

    public Pictogram GetPictogram()
    {
        return Data.pictograms.ContainsKey(pictogramID) ? Data.pictograms[pictogramID] : null;
    }
}
