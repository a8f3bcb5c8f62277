/// <summary>
/// Contract that selects a bike by number and switches its sprite states.
/// </summary>
public interface IBikeSprites
{
    void BikeNr(int bikeNr);
    void Normal();
    void PoppedFront();
    void PoppedBack();
}
