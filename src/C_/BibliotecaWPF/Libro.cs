/*
 * Holds one book's title and author; the main window lists, adds, removes, saves and loads these
 * records.
 */
namespace BibliotecaWPF
{
    public class Libro
    {
        public string Titolo { get; set; }
        public string Autore { get; set; }
    }
}
