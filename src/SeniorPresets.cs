/*
 * Builds the fixed catalogue of ready-made tiles that PresetChooser filters and lists. Each entry
 * has a category, a name, a short description, a kind and a target. Most entries open a web
 * address; the last four use other kinds with an empty target.
 */
using System.Collections.Generic;

namespace VelneNo {
    internal static class SeniorPresets {
        /// <summary>
        /// Each call builds a new list with new SeniorPreset objects, so entries changed by one
        /// caller do not show up in a list returned to another. The list has 23 entries across six
        /// categories. Their category strings must match the names PresetChooser adds to its combo
        /// box, since filtering compares them with ==.
        /// </summary>
        public static List<SeniorPreset> All() {
            // List order is display order. RefreshCatalog keeps it, so entries of one category
            // that sit apart here, such as the culture entries, also appear apart under the
            // all-areas filter, where the first entry is selected by default.
            return new List<SeniorPreset> {
                new SeniorPreset("Zábava a kultura", "iVysílání", "Pořady České televize živě i ze záznamu", "web", "https://www.ceskatelevize.cz/ivysilani/"),
                new SeniorPreset("Zábava a kultura", "Rádio", "Český rozhlas, pořady a audioknihy", "web", "https://www.mujrozhlas.cz/"),
                new SeniorPreset("Zábava a kultura", "Hry a křížovky", "Solitaire, křížovky a sudoku", "web", "https://www.msn.com/cs-cz/play"),
                new SeniorPreset("Rodina", "WhatsApp", "Zprávy a fotografie od rodiny", "web", "https://web.whatsapp.com/"),
                new SeniorPreset("Rodina", "Facebook", "Novinky od rodiny a přátel", "web", "https://www.facebook.com/"),
                new SeniorPreset("Zdraví a služby", "Moje VZP", "Online služby VZP (pro pojištěnce VZP)", "web", "https://moje.vzp.cz/"),
                new SeniorPreset("Zdraví a služby", "Balík od pošty", "Sledování zásilky České pošty", "web", "https://www.postaonline.cz/trackandtrace"),
                new SeniorPreset("Zdraví a služby", "Zásilkovna", "Sledování zásilek Zásilkovny", "web", "https://tracking.packeta.com/cs/"),
                new SeniorPreset("Každý den", "Novinky", "Zpravodajství z domova i světa", "web", "https://www.seznamzpravy.cz/"),
                new SeniorPreset("Každý den", "Počasí", "Předpověď počasí v ČR", "web", "https://www.chmi.cz/"),
                new SeniorPreset("Každý den", "Kalendář", "Otevřít osobní kalendář", "web", "https://calendar.google.com/"),
                new SeniorPreset("Každý den", "Mapy", "Vyhledávání míst a tras", "web", "https://mapy.com/"),
                new SeniorPreset("Každý den", "Jízdní řády", "Vlaky, autobusy a MHD", "web", "https://idos.cz/"),
                new SeniorPreset("Zábava a kultura", "Recepty", "Inspirace pro vaření", "web", "https://www.recepty.cz/"),
                new SeniorPreset("Zábava a kultura", "YouTube", "Videa, hudba a návody", "web", "https://www.youtube.com/"),
                new SeniorPreset("Zábava a kultura", "TV program", "Co právě dávají v televizi", "web", "https://tv.seznam.cz/"),
                new SeniorPreset("Zdraví a služby", "Úřady online", "Portál veřejné správy", "web", "https://portal.gov.cz/"),
                new SeniorPreset("Internet a komunikace", "Internet", "Vyhledávání a webové stránky", "web", "https://www.seznam.cz/"),
                new SeniorPreset("Internet a komunikace", "E-mail", "Otevřít elektronickou poštu", "web", "https://email.seznam.cz/"),
                new SeniorPreset("Rodina", "Videohovor s rodinou", "Otevřít nastavené rodinné spojení", "familycall", ""),
                new SeniorPreset("Počítač a pomoc", "Fotografie", "Prohlížet vlastní fotografie", "photos", ""),
                new SeniorPreset("Počítač a pomoc", "Dokumenty", "Otevřít uložené soubory", "documents", ""),
                new SeniorPreset("Počítač a pomoc", "Potřebuji pomoc", "Kontakt a vzdálená podpora", "help", "")
            };
        }
    }
}
