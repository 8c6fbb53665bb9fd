namespace Zaldato.Main.Notifications
{
    /// <summary>
    /// A country or region offered by the country and region selector.
    /// </summary>
    public class CountryRegion
    {
    }
}
