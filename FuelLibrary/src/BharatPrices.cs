namespace FuelLibrary
{
    /// <summary>
    /// One row of BP's price spreadsheet.
    /// </summary>
    public class BharatPrices
    {
        public string state { get; set; }
        public string state_capital { get; set; }
    }
}
