/*
 * Pairs one exchange string with a list of transaction strings, which the constructor starts
 * empty.
 */
using System.Collections.Generic;

namespace RevitConnector.Models
{
    public class UpdatedExchange
    {
        public string Exchange { get; set; }

        public List<string> Transactions { get; set; }

        public UpdatedExchange()
        {
            Transactions = new List<string>();
        }
    }
}
