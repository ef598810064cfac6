/*
 * Groups Header, Footer and Table entries plus option strings into one settable object; each list
 * stays null until assigned.
 */
using ZenteRen;
using System.Collections.Generic;

namespace XamarinTest
{
    public class Pruefliste
    {
        public List<Header> Header { get; set; }
        public List<Footer> Footer { get; set; }
        public List<Table> Table { get; set; }
        public List<string> Options { get; set; }
    }
}
