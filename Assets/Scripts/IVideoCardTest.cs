/// <summary>
/// A graphics card check: true when the card with this vendor and model id is acceptable.
/// </summary>
public interface IVideoCardTest
{
    bool Test(int vendor, int model);
}
