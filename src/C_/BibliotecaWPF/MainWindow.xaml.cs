using Microsoft.VisualBasic;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BibliotecaWPF
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Insertion order is kept. It sets both the display order and the numbers offered by
        /// RimuoviLibro.
        /// </summary>
        private List<Libro> libreria = new List<Libro>(); // Lista di libri

        public MainWindow()
        {
            // This must run before InizializzaWebView, because webView is created here.
            InitializeComponent();

            // Inizializza WebView2
            InizializzaWebView();
        }

        /// <summary>
        /// This is async void, so the constructor does not wait for it. Exceptions must be caught
        /// here, or they would not reach any caller.
        /// </summary>
        private async void InizializzaWebView()
        {
            try
            {
                // Controlla se CoreWebView2 è già inizializzato
                if (webView.CoreWebView2 == null)
                {
                    // Crea un ambiente CoreWebView2 con una cartella utente specifica
                    var environment = await CoreWebView2Environment.CreateAsync(null, "webview2_cache");

                    // Inizializza WebView2 con l'ambiente esplicito
                    await webView.EnsureCoreWebView2Async(environment);
                }

                // Percorso al file HTML in WPF
                string htmlPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "index.html");

                // Controlla che il file esista prima di caricarlo
                if (System.IO.File.Exists(htmlPath))
                {
                    // Carica il file HTML all'interno di WebView2
                    webView.Source = new Uri(htmlPath);
                }
                else
                {
                    // The NavigationCompleted handler is still attached when the file is missing.
                    MessageBox.Show($"Il file HTML non è stato trovato: {htmlPath}");
                }

                // Aggiungi un gestore di eventi per quando la navigazione è completata
                webView.CoreWebView2.NavigationCompleted += InizializzaEventiPulsanti;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Errore durante il caricamento della pagina: " + ex.Message);
            }
        }

        /// <summary>
        /// This runs after every completed navigation, including reloads. Assigning onclick
        /// replaces any earlier handler instead of adding a second one, so each button posts its
        /// message once.
        /// </summary>
        private async void InizializzaEventiPulsanti(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                // Esegui lo script per trovare i pulsanti e aggiungere gli eventi
                await webView.CoreWebView2.ExecuteScriptAsync(@"
                    document.querySelector('.button_salva').onclick = function() {
                        chrome.webview.postMessage('Salva');
                    };
                    document.querySelector('.button_carica').onclick = function() {
                        chrome.webview.postMessage('Carica');
                    };
                    document.querySelector('.button_esci').onclick = function() {
                        chrome.webview.postMessage('Esci');
                    };
                    document.querySelector('.button_aggiungi').onclick = function() {
                        chrome.webview.postMessage('Aggiungi');
                    };
                    document.querySelector('.button_rimuovi').onclick = function() {
                        chrome.webview.postMessage('Rimuovi');
                    };
                    document.querySelector('.button_stampa').onclick = function() {
                        chrome.webview.postMessage('Stampa');
                    };
                ");

                // Gestisci i messaggi dal WebView2 (una sola volta, anche se la pagina viene ricaricata)
                webView.CoreWebView2.WebMessageReceived -= WebMessageReceived;
                webView.CoreWebView2.WebMessageReceived += WebMessageReceived;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Errore nell'inizializzare gli eventi dei pulsanti: " + ex.Message);
            }
        }

        private void WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Ottieni il comando inviato dal JavaScript
            string command = e.TryGetWebMessageAsString();

            // Esegui l'azione corrispondente al comando
            switch (command)
            {
                case "Salva":
                    SalvaCSV();
                    break;

                case "Carica":
                    CaricaCSV();
                    break;

                case "Esci":
                    Application.Current.Shutdown();
                    break;

                case "Aggiungi":
                    AggiungiLibro();
                    break;

                case "Rimuovi":
                    RimuoviLibro();
                    break;

                case "Stampa":
                    StampaLibreria();
                    break;

                // Any string not listed above is reported here, including the result of a message
                // that is not a string.
                default:
                    MessageBox.Show("Comando non riconosciuto: " + command);
                    break;
            }
        }


        private void AggiungiLibro()
        {
            string titolo = Interaction.InputBox("Inserisci il titolo del libro:", "Aggiungi Libro", "Titolo Default");
            string autore = Interaction.InputBox("Inserisci l'autore del libro:", "Aggiungi Libro", "Autore Default");

            // InputBox returns an empty string when the user cancels, so cancelling either prompt
            // ends up here and nothing is added.
            if (!string.IsNullOrWhiteSpace(titolo) && !string.IsNullOrWhiteSpace(autore))
            {
                libreria.Add(new Libro { Titolo = titolo, Autore = autore });
                StampaLibreria();
            }
            else
            {
                MessageBox.Show("Titolo e autore non possono essere vuoti.");
            }
        }

        private void RimuoviLibro()
        {
            if (libreria.Any())
            {
                // The list shown starts at 1. Only 1 to Count is accepted, and RemoveAt(index - 1)
                // maps it back to the 0-based position.
                string listaLibri = string.Join("\n", libreria.Select((l, i) => $"{i + 1}. {l.Titolo} di {l.Autore}"));
                if (int.TryParse(Interaction.InputBox($"Scegli il numero del libro da rimuovere:\n{listaLibri}", "Rimuovi Libro", "1"), out int index)
                    && index > 0 && index <= libreria.Count)
                {
                    libreria.RemoveAt(index - 1);
                    StampaLibreria();
                }
                else
                {
                    MessageBox.Show("Indice non valido.");
                }
            }
            else
            {
                MessageBox.Show("Nessun libro da rimuovere.");
            }
        }

        private void StampaLibreria()
        {
            string libri = "<strong>Libreria:</strong><br>";
            foreach (var libro in libreria)
            {
                // Each title and author is HTML-encoded, so a "<" in a title is shown as text and
                // is not read as markup by innerHTML.
                libri += $"{System.Net.WebUtility.HtmlEncode(libro.Titolo)} di {System.Net.WebUtility.HtmlEncode(libro.Autore)}<br>";
            }
            // Backslashes are doubled first so the escapes added for backticks and dollar signs
            // are not doubled again. Without this, a title containing ` or ${ would end the
            // template literal in the script below or be evaluated as an expression.
            libri = libri.Replace("\\", "\\\\").Replace("`", "\\`").Replace("$", "\\$");
            webView.CoreWebView2.ExecuteScriptAsync($"document.querySelector('.output-box').innerHTML = `{libri}`");
        }

        private void SalvaCSV()
        {
            // Creare e configurare la finestra di dialogo Salva File
            var dialog = new SaveFileDialog
            {
                Filter = "File CSV (*.csv)|*.csv", // Imposta il filtro per i file CSV
                Title = "Salva Libreria",          // Titolo della finestra di dialogo
                FileName = "libreria.csv"          // Nome file predefinito
            };

            // Mostra la finestra di dialogo
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // Salva la lista dei libri nel file specificato
                    var lines = libreria.Select(libro => $"{CampoCSV(libro.Titolo)},{CampoCSV(libro.Autore)}");
                    // Any existing file is overwritten. An empty library gives an empty file.
                    System.IO.File.WriteAllLines(dialog.FileName, lines);

                    // Mostra un messaggio di conferma
                    MessageBox.Show("Libreria salvata in: " + dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Errore durante il salvataggio della libreria: " + ex.Message);
                }
            }
        }

        private void CaricaCSV()
        {
            // Creare e configurare la finestra di dialogo Apri File
            var dialog = new OpenFileDialog
            {
                Filter = "File CSV (*.csv)|*.csv", // Imposta il filtro per file CSV
                Title = "Carica Libreria"          // Titolo della finestra di dialogo
            };

            // Mostra la finestra di dialogo
            if (dialog.ShowDialog() == true)
            {
                // The list is replaced, not merged. Rows that do not split into exactly two
                // fields, such as empty lines, are skipped without notice. If reading fails,
                // libreria keeps its old contents, because it is assigned only after ToList
                // completes.
                try
                {
                    // Carica i dati dal file CSV
                    libreria = System.IO.File.ReadAllLines(dialog.FileName)
                        .Select(line => DividiRigaCSV(line))
                        .Where(parts => parts.Length == 2)
                        .Select(parts => new Libro { Titolo = parts[0], Autore = parts[1] })
                        .ToList();

                    // Stampa la libreria aggiornata
                    StampaLibreria();

                    // Mostra un messaggio di conferma
                    MessageBox.Show("Libreria caricata da: " + dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Errore durante il caricamento della libreria: " + ex.Message);
                }
            }
        }

        // Racchiude il campo tra virgolette se contiene virgole o virgolette
        private static string CampoCSV(string campo)
        {
            // Embedded quotes are doubled inside the wrapping quotes, e.g. a"b,c becomes "a""b,c",
            // which DividiRigaCSV reads back as a"b,c.
            return campo.Contains(',') || campo.Contains('"') ? "\"" + campo.Replace("\"", "\"\"") + "\"" : campo;
        }

        // Divide una riga CSV nei suoi campi, anche se tra virgolette
        private static string[] DividiRigaCSV(string riga)
        {
            // TextFieldParser handles quoted fields, so "a,b",c gives two fields, not three. For
            // an empty line ReadFields returns null, which becomes an empty array.
            using (var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(new System.IO.StringReader(riga)) { Delimiters = new[] { "," }, TrimWhiteSpace = false })
            {
                return parser.ReadFields() ?? new string[0];
            }
        }

    }
}
