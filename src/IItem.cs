/// <summary>
/// A pickup that the player's Collector collects on contact.
/// </summary>
public interface IItem
{
    void Collect();
}
