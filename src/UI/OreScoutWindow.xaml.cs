/*
 * Backs a WPF window with three tabs. The ore tab lists and filters ores and shows their
 * signatures, rows by fragment count, and ship sites. The site tab lists sites and the ores found
 * there for a chosen mining mode. The decomposer tab turns a scanned cluster value into the
 * possible ores. Every list is rebuilt from the catalog of the MiningDataService: at start-up,
 * when the catalog-changed event fires, and after a manual refresh. The flags _laden and _bereit
 * stop selection and text events fired during those rebuilds from counting as user input. Choices
 * such as tolerance, last site, bookmark list and HUD state go into OreScoutSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using OreScout.Core;
using OreScout.Services;
using SCOverlay.API;

namespace OreScout.UI
{
    /// <summary>Hauptfenster: Erze durchsuchen, Orte durchsuchen, Ablesung zerlegen.</summary>
    public partial class OreScoutWindow : Window
    {
        private readonly IAddonHost _host;
        private readonly MiningDataService _daten;
        private readonly OreScoutSettings _einst;
        private readonly Action _hudGeaendert;

        /// <summary>
        /// Each collection is bound once as an ItemsSource in the constructor and is later only
        /// cleared and refilled, so the bindings stay valid.
        /// </summary>
        private readonly ObservableCollection<ErzZeile> _erze = new();
        private readonly ObservableCollection<OrtZeile> _orte = new();
        private readonly ObservableCollection<SignaturZeile> _signaturen = new();
        private readonly ObservableCollection<ErzOrtZeile> _erzOrte = new();
        private readonly ObservableCollection<VorkommenZeile> _ortErze = new();
        private readonly ObservableCollection<LoesungZeile> _loesungen = new();

        /// <summary>Beim Aufbau der Liste wird der Wechsel nicht als Auswahl gezaehlt.</summary>
        private bool _laden;

        /// <summary>Erst nach dem Aufbau reagieren die Ereignisse der Steuerelemente.</summary>
        private bool _bereit;

        /// <summary>
        /// Holds at most one help window. It is reset to null when that window closes, so the next
        /// click opens a new one.
        /// </summary>
        private HilfeWindow _hilfe;
        /// <summary>
        /// Key of the ore shown in the detail panel. FuelleErze uses it to select the same row
        /// again after the list is rebuilt.
        /// </summary>
        private string _gewaehltesErz;
        /// <summary>
        /// Id of the site shown in the site panel. FuelleOrte and Abbau_Changed use it to restore
        /// or refresh that panel.
        /// </summary>
        private string _gewaehlterOrt;

        /// <summary>
        /// hudGeaendert is optional and is called after the bookmark list or the HUD switch
        /// changes. Nothing else here needs it.
        /// </summary>
        public OreScoutWindow(IAddonHost host, MiningDataService daten, OreScoutSettings einst, Action hudGeaendert = null)
        {
            _host = host;
            _daten = daten;
            _einst = einst;
            _hudGeaendert = hudGeaendert;

            InitializeComponent();
            SCOverlayNyx.NyxBridge.Apply(this, host);
            // Lets this WPF window receive keyboard input when it is shown modelessly from a
            // Windows Forms host.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);

            LstErze.ItemsSource = _erze;
            LstOrte.ItemsSource = _orte;
            LstSignaturen.ItemsSource = _signaturen;
            LstErzOrte.ItemsSource = _erzOrte;
            LstOrtErze.ItemsSource = _ortErze;
            LstLoesungen.ItemsSource = _loesungen;

            // Fenster am Titelbalken verschieben.
            TitleBar.MouseLeftButtonDown += (_, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    try { DragMove(); }
                    catch { /* kein Verschieben, wenn die Maus nicht gehalten wird */ }
                }
            };

            // Esc schliesst, Enter im Signaturfeld rechnet.
            PreviewKeyDown += (_, e) =>
            {
                // PreviewKeyDown tunnels, so Escape closes the window even while a child control
                // has focus. Enter is handled separately in Signatur_KeyDown.
                if (e.Key == Key.Escape) { Close(); return; }
            };

            TxtVersion.Text = "v" + Assembly.GetExecutingAssembly().GetName().Version;

            // Die Auswahlen aufbauen, ohne dabei Auswertungen anzustossen.
            _laden = true;
            // Each tolerance item keeps its number in Tag; TagVon and WaehleNachTag read it back.
            // Zero is labelled "exakt".
            foreach (int tol in new[] { 0, 5, 10, 15, 25, 50 })
            {
                CmbToleranz.Items.Add(new ComboBoxItem
                {
                    Content = tol == 0 ? "exakt" : "+/- " + tol,
                    Tag = tol,
                });
            }
            // A stored tolerance missing from the list, such as 20, falls back to the first item,
            // 0. This selection raises no evaluation because _laden is set and _bereit is still
            // false.
            WaehleNachTag(CmbToleranz, _einst.Toleranz);
            ChkHud.IsChecked = _einst.HudAn;
            _laden = false;

            // The handler is removed again in Closed so the service does not keep a closed window
            // alive or rebuild its controls.
            _daten.KatalogGeaendert += AufKatalogGeaendert;
            Closed += (_, _) =>
            {
                _daten.KatalogGeaendert -= AufKatalogGeaendert;
                try { _hilfe?.Close(); } catch { }
                _hilfe = null;
            };

            // _bereit is set only after the first build, so text and selection events raised while
            // filling the lists are ignored.
            SetzeReiter("erz");
            Neuaufbau();
            _bereit = true;
        }

        private void AufKatalogGeaendert(MiningKatalog k, KatalogHerkunft h)
        {
            // The parameters are not needed; Neuaufbau reads the current catalog and state from
            // the service.
            // The catalog event is handled by queuing the rebuild on the window's dispatcher
            // rather than running it here. Control access then happens on the UI thread.
            try { Dispatcher.BeginInvoke(new Action(Neuaufbau)); }
            catch (Exception ex) { _host.LogError("OreScout: Fenster konnte nicht aktualisiert werden.", ex); }
        }

        // ---------------------------------------------------------------- Hilfen

        private static void WaehleNachTag(ComboBox box, int wert)
        {
            // The foreach casts every item to ComboBoxItem, which holds for the tolerance box
            // built above. The first item with a matching int Tag wins.
            foreach (ComboBoxItem i in box.Items)
            {
                if (i.Tag is int v && v == wert) { box.SelectedItem = i; return; }
            }
            if (box.Items.Count > 0) { box.SelectedIndex = 0; }
        }

        /// <summary>
        /// Gives the fallback when nothing is selected or the selected item's Tag is not an int.
        /// </summary>
        private static int TagVon(ComboBox box, int standard)
            => box.SelectedItem is ComboBoxItem i && i.Tag is int v ? v : standard;

        /// <summary>
        /// Gives the fallback when nothing is selected or the selected item's Tag is not a string.
        /// ZeigeOrt uses it with "ship".
        /// </summary>
        private static string TagTextVon(ComboBox box, string standard)
            => box.SelectedItem is ComboBoxItem i && i.Tag is string s ? s : standard;

        // ---------------------------------------------------------------- Daten

        private MiningKatalog Katalog => _daten.Katalog;

        /// <summary>
        /// Without a catalog, the decomposer inputs are disabled and the footer shows the last
        /// error or a loading note. The existing lists are left as they are.
        /// </summary>
        private void Neuaufbau()
        {
            MiningKatalog k = Katalog;
            bool daDaten = k != null;
            BtnZerlegen.IsEnabled = daDaten;
            TxtSignatur.IsEnabled = daDaten;
            CmbZerlegeOrt.IsEnabled = daDaten;

            if (k == null)
            {
                TxtDatenstand.Text = _daten.Zustand.LetzterFehler != null
                    ? "Keine Daten: " + _daten.Zustand.LetzterFehler
                    : "Daten werden geladen ...";
                return;
            }

            // The footer is written last because it replaces whatever text the loading branch left
            // in TxtDatenstand.
            FuelleErze();
            FuelleOrte();
            FuelleZerlegeOrte(k);
            AktualisiereFusszeile();
        }

        private void AktualisiereFusszeile()
        {
            MiningKatalog k = Katalog;
            if (k == null) return;
            // An origin outside the three known values gives an empty text, and then no
            // parenthesis is added.
            string herkunft = _daten.Zustand.Herkunft switch
            {
                KatalogHerkunft.Netz => "frisch geladen",
                KatalogHerkunft.Bestaetigt => "geprueft",
                KatalogHerkunft.Zwischenspeicher => "gespeichert",
                _ => "",
            };
            // For example, 40 ores, 60 sites and origin Netz end with "- 40 Erze, 60 Orte (frisch
            // geladen)".
            TxtDatenstand.Text = $"Patch {k.Patch} - Stand {k.Stand} - {k.Erze.Count} Erze, {k.Orte.Count} Orte"
                + (herkunft.Length > 0 ? " (" + herkunft + ")" : "");

            int gemerkt = _einst.Merkliste.Count;
            TxtMerkliste.Text = gemerkt switch
            {
                0 => "Nichts gemerkt",
                1 => "1 Erz gemerkt",
                _ => $"{gemerkt} Erze gemerkt",
            };
        }

        // ---------------------------------------------------------------- Reiter

        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            // The tab name comes from the button's Tag. A sender without a string Tag does
            // nothing.
            if (sender is Button b && b.Tag is string reiter) { SetzeReiter(reiter); }
        }

        /// <summary>
        /// Any name other than "erz", "ort" or "zerleger" hides all three panels and dims all three
        /// buttons.
        /// </summary>
        private void SetzeReiter(string reiter)
        {
            PanelErz.Visibility = reiter == "erz" ? Visibility.Visible : Visibility.Collapsed;
            PanelOrt.Visibility = reiter == "ort" ? Visibility.Visible : Visibility.Collapsed;
            PanelZerleger.Visibility = reiter == "zerleger" ? Visibility.Visible : Visibility.Collapsed;

            void Male(Button b, bool aktiv)
            {
                b.Opacity = aktiv ? 1.0 : 0.62;
                b.FontWeight = aktiv ? FontWeights.SemiBold : FontWeights.Normal;
            }
            Male(BtnTabErz, reiter == "erz");
            Male(BtnTabOrt, reiter == "ort");
            Male(BtnTabZerleger, reiter == "zerleger");
            // Switching to the decomposer moves focus to the input so a value can be typed at
            // once.
            if (reiter == "zerleger") { TxtSignatur.Focus(); }
        }

        // ---------------------------------------------------------------- Erze

        private void FuelleErze()
        {
            MiningKatalog k = Katalog;
            if (k == null) return;
            string rohfilter = TxtErzSuche.Text.Trim();
            TxtErzSuchePlatzhalter.Visibility = rohfilter.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

            List<string> merkliste = _einst.Merkliste;
            // Falls back to Aqua if the window has no "Accent" resource.
            Brush akzent = (Brush)TryFindResource("Accent") ?? Brushes.Aqua;

            // _laden must be set before Clear. Clearing the list raises a selection change, and
            // without the flag LstErze_Changed would call ZeigeErz(null) and lose the remembered
            // key.
            _laden = true;
            string vorher = _gewaehltesErz;
            _erze.Clear();
            foreach (Erz e in k.Erze)
            {
                if (rohfilter.Length > 0
                    && !e.Anzeige.Contains(rohfilter, StringComparison.CurrentCultureIgnoreCase)
                    && !e.Schluessel.Contains(rohfilter, StringComparison.OrdinalIgnoreCase))
                { continue; }

                // Bookmarks are compared with the ore key ignoring case, so "Quantanium" and
                // "quantanium" count as the same entry.
                bool gemerkt = merkliste.Any(m => string.Equals(m, e.Schluessel, StringComparison.OrdinalIgnoreCase));
                // Neben dem Namen steht die Basissignatur, vorrangig die des Asteroiden.
                Signal signalAsteroid = k.FindeSignal(e.Schluessel, "asteroid");
                Signal signalOberflaeche = k.FindeSignal(e.Schluessel, "surface");
                // Uses the asteroid signature if there is one, otherwise the surface signature.
                // With neither, the side text stays empty.
                int? kennung = signalAsteroid?.Signatur ?? signalOberflaeche?.Signatur;

                _erze.Add(new ErzZeile
                {
                    Schluessel = e.Schluessel,
                    Anzeige = e.Anzeige,
                    Nebentext = kennung?.ToString(CultureInfo.CurrentCulture) ?? "",
                    MerkGlyph = gemerkt ? "\uE735" : "",
                    MerkFarbe = gemerkt ? akzent : Brushes.Transparent,
                });
            }
            _laden = false;

            // Setting SelectedItem after _laden is cleared raises LstErze_Changed, which refreshes
            // the detail panel. If the filter hides the ore, the panel is cleared and the key
            // forgotten, so removing the filter later does not bring the selection back.
            if (vorher != null)
            {
                ErzZeile treffer = _erze.FirstOrDefault(z => z.Schluessel == vorher);
                if (treffer != null) { LstErze.SelectedItem = treffer; }
                else { ZeigeErz(null); }
            }
        }

        private void ErzSuche_Changed(object sender, TextChangedEventArgs e)
        {
            // Ignores the TextChanged events fired while the window is built.
            if (!_bereit) { return; }
            FuelleErze();
        }

        private void LstErze_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes caused by rebuilding the list.
            if (_laden || !_bereit) { return; }
            ZeigeErz((LstErze.SelectedItem as ErzZeile)?.Schluessel);
        }

        /// <summary>
        /// A null key or one the catalog does not know resets the panel and disables the bookmark
        /// button. Both lists are cleared first in every case.
        /// </summary>
        private void ZeigeErz(string schluessel)
        {
            _gewaehltesErz = schluessel;
            _signaturen.Clear();
            _erzOrte.Clear();

            MiningKatalog k = Katalog;
            Erz e = (k != null && schluessel != null) ? k.FindeErz(schluessel) : null;
            if (k == null || e == null)
            {
                TxtErzName.Text = "Kein Erz gewaehlt";
                TxtErzKenn.Text = "";
                BtnMerken.IsEnabled = false;
                BtnMerken.Content = "Merken";
                TxtKeineSignatur.Visibility = Visibility.Collapsed;
                TxtKeinVorkommen.Visibility = Visibility.Collapsed;
                return;
            }

            TxtErzName.Text = e.Anzeige;

            var merkmale = new List<string>();
            if (e.IstFps) { merkmale.Add("FPS-Abbau"); }
            if (e.IstFahrzeug) { merkmale.Add("Fahrzeug-Abbau"); }
            // "0.##" keeps at most two decimals using the current culture, e.g. 1.234 becomes
            // "1.23", or "1,23" under German settings.
            TxtErzKenn.Text = $"Widerstand {e.Widerstand:0.##} - Instabilitaet {e.Instabilitaet:0.##} - "
                              + $"Clusterfaktor {e.ClusterFaktor:0.##}"
                              + (merkmale.Count > 0 ? " - " + string.Join(", ", merkmale) : "");

            BtnMerken.IsEnabled = true;
            BtnMerken.Content = _einst.IstGemerkt(e.Schluessel) ? "Nicht mehr merken" : "Merken";

            // Kennungen und Staffel je Tabellengruppe.
            foreach ((string name, Signal signal) in k.SignalGruppen(e.Schluessel))
            {
                IReadOnlyList<(int Brocken, int Signatur)> staffel = k.Staffel(signal.Erz, signal.Kontext);
                // A tier whose maximum is one fragment is labelled "einzeln". Higher tiers show
                // "bis N Brocken".
                int maxBrocken = Seltenheit.MaxBrocken(signal.Tier);
                _signaturen.Add(new SignaturZeile
                {
                    Kopf = string.Join(" / ", name.Split(" / ").Select(KontextName))
                           + "   -   " + Seltenheit.Anzeige(signal.Tier)
                           + (maxBrocken > 1 ? $", bis {maxBrocken} Brocken" : ", einzeln"),
                    Zeilen = staffel.Select(t => new StaffelZeile
                    {
                        BrockenText = t.Brocken == 1 ? "1 Brocken" : $"{t.Brocken} Brocken",
                        Signatur = t.Signatur.ToString("N0", CultureInfo.CurrentCulture),
                    }).ToList(),
                });
            }
            TxtKeineSignatur.Visibility = _signaturen.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            // Orte, an denen das Erz vorkommt.
            foreach ((Ort o, OrtErz v) in k.OrteMitErz(e.Schluessel, "ship"))
            {
                _erzOrte.Add(new ErzOrtZeile
                {
                    OrtName = o.Name + "  (" + o.System + ")",
                    ChanceText = Prozent(v.Chance),
                });
            }
            TxtKeinVorkommen.Visibility = _erzOrte.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// After toggling, the list is rebuilt to update the bookmark mark, the footer count is
        /// refreshed, and the HUD callback runs.
        /// </summary>
        private void Merken_Click(object sender, RoutedEventArgs e)
        {
            if (_gewaehltesErz == null) { return; }
            // The returned flag is used as the new bookmark state for the button label.
            bool nun = _einst.Umschalten(_gewaehltesErz);
            BtnMerken.Content = nun ? "Nicht mehr merken" : "Merken";
            FuelleErze();
            AktualisiereFusszeile();
            _hudGeaendert?.Invoke();
        }

        // ---------------------------------------------------------------- Orte

        private void FuelleOrte()
        {
            MiningKatalog k = Katalog;
            if (k == null) return;
            string rohfilter = TxtOrtSuche.Text.Trim();
            TxtOrtSuchePlatzhalter.Visibility = rohfilter.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

            // Same guard as in FuelleErze: without it, clearing the list would reset
            // _gewaehlterOrt through LstOrte_Changed.
            _laden = true;
            string vorher = _gewaehlterOrt;
            _orte.Clear();
            foreach (Ort o in k.Orte)
            {
                if (rohfilter.Length > 0
                    && !o.Name.Contains(rohfilter, StringComparison.CurrentCultureIgnoreCase)
                    && !o.System.Contains(rohfilter, StringComparison.CurrentCultureIgnoreCase))
                { continue; }
                _orte.Add(new OrtZeile { Id = o.Id, Anzeige = o.Name, Nebentext = o.System + " - " + TypName(o.Typ) });
            }
            _laden = false;

            if (vorher != null)
            {
                OrtZeile treffer = _orte.FirstOrDefault(z => z.Id == vorher);
                // Setting the selection raises LstOrte_Changed, which runs ZeigeOrt again with the
                // same id.
                if (treffer != null) { LstOrte.SelectedItem = treffer; }
            }
        }

        private void OrtSuche_Changed(object sender, TextChangedEventArgs e)
        {
            if (!_bereit) { return; }
            FuelleOrte();
        }

        private void LstOrte_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_laden || !_bereit) { return; }
            ZeigeOrt((LstOrte.SelectedItem as OrtZeile)?.Id);
        }

        /// <summary>
        /// Changing the mining mode redraws the current site with the new mode. With no site chosen
        /// it only resets the panel.
        /// </summary>
        private void Abbau_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_laden || !_bereit) { return; }
            ZeigeOrt(_gewaehlterOrt);
        }

        /// <summary>
        /// A null or unknown id resets the panel. Otherwise the ores are listed for the mining mode
        /// in CmbAbbau, defaulting to "ship".
        /// </summary>
        private void ZeigeOrt(string id)
        {
            _gewaehlterOrt = id;
            _ortErze.Clear();

            MiningKatalog k = Katalog;
            Ort o = (k != null && id != null) ? k.FindeOrt(id) : null;
            if (k == null || o == null)
            {
                TxtOrtName.Text = "Kein Ort gewaehlt";
                TxtOrtKenn.Text = "";
                TxtOrtLeer.Visibility = Visibility.Collapsed;
                return;
            }

            TxtOrtName.Text = o.Name;
            // A site without a signal context gets a note saying no signatures can be shown,
            // instead of a table name.
            TxtOrtKenn.Text = string.IsNullOrEmpty(o.SignalKontext)
                ? o.System + " - " + TypName(o.Typ) + " - kein Signal-Kontext hinterlegt, daher keine Signaturen"
                : $"{o.System} - {TypName(o.Typ)} - Signaturen nach Tabelle '{KontextName(o.SignalKontext)}'";

            string abbau = TagTextVon(CmbAbbau, "ship");
            foreach (OrtsVorkommen v in k.VorkommenAn(o, abbau))
            {
                _ortErze.Add(new VorkommenZeile
                {
                    ErzName = v.Erz.Anzeige,
                    ChanceText = Prozent(v.Chance),
                    SignaturText = v.Signatur?.ToString(CultureInfo.CurrentCulture) ?? "-",
                    QuelleText = v.Bestaetigt ? "gemessen" : "abgeleitet",
                    QuelleTip = v.Bestaetigt
                        ? "Im Spiel nachgemessen."
                        : "Aus den Spieldaten abgeleitet, im Spiel noch nicht bestaetigt.",
                });
            }
            TxtOrtLeer.Visibility = _ortErze.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        // ---------------------------------------------------------------- Zerleger

        private void FuelleZerlegeOrte(MiningKatalog k)
        {
            _laden = true;
            string vorher = (CmbZerlegeOrt.SelectedItem as OrtZeile)?.Id ?? _einst.LetzterOrt;
            // Clearing raises ZerlegeOrt_Changed. _laden keeps that, and the selection below, from
            // saving the last site and starting a calculation.
            CmbZerlegeOrt.Items.Clear();
            // The entry with an empty Id stands for "no site". Zerlegen treats it like having no
            // selection.
            CmbZerlegeOrt.Items.Add(new OrtZeile { Id = "", Anzeige = "(ohne Ort - alle Erze)" });
            foreach (Ort o in k.ZerlegbareOrte())
            {
                CmbZerlegeOrt.Items.Add(new OrtZeile
                {
                    Id = o.Id,
                    Anzeige = o.Name + "  (" + o.System + ")",
                    Nebentext = TypName(o.Typ),
                });
            }
            // Every item here is an OrtZeile, so the cast in the loop holds. The first entry with
            // an equal Id is selected.
            foreach (OrtZeile z in CmbZerlegeOrt.Items)
            {
                if (z.Id == vorher) { CmbZerlegeOrt.SelectedItem = z; break; }
            }
            _laden = false;
        }

        private void ZerlegeOrt_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_laden || !_bereit) { return; }
            // The chosen id, empty for "no site", is saved before recalculating.
            if (CmbZerlegeOrt.SelectedItem is OrtZeile o) { _einst.LetzterOrt = o.Id; }
            Zerlegen();
        }

        private void Zerleger_Option_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (_laden || !_bereit) { return; }
            // The tolerance is saved and the result recalculated at once. Zero is used if nothing
            // is selected.
            _einst.Toleranz = TagVon(CmbToleranz, 0);
            Zerlegen();
        }

        private void Signatur_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Zerlegen();
                // Marking Enter handled stops it from reaching other handlers after the
                // calculation.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Typing does not calculate. Only emptying the box clears the old results and shows the
        /// instructions again.
        /// </summary>
        private void Signatur_Changed(object sender, TextChangedEventArgs e)
        {
            if (_laden || !_bereit) { return; }
            if (TxtSignatur.Text.Trim().Length == 0)
            {
                _loesungen.Clear();
                TxtZerlegeMeldung.Text = "Ort waehlen, Clusterwert eingeben, Enter.";
            }
        }

        private void Zerlegen_Click(object sender, RoutedEventArgs e) => Zerlegen();

        /// <summary>
        /// Each call clears the results and header first, then stops at the first failing step with
        /// a message: no catalog, empty input, not a number, no signatures for the context, no
        /// match. Only then are rows added.
        /// </summary>
        private void Zerlegen()
        {
            _loesungen.Clear();
            TxtZerlegeKopf.Text = "ERGEBNIS";

            MiningKatalog k = Katalog;
            if (k == null) { TxtZerlegeMeldung.Text = "Es sind noch keine Daten geladen."; return; }

            // Der gewaehlte Ort filtert und bestimmt den Signal-Kontext.
            Ort ort = null;
            if (CmbZerlegeOrt.SelectedItem is OrtZeile oz && oz.Id.Length > 0)
            {
                ort = k.FindeOrt(oz.Id);
            }
            // The site's signal context is used, or "asteroid" if there is no site or it has none.
            // An empty context is kept as it is, not replaced.
            string kontext = ort?.SignalKontext ?? "asteroid";

            // Dots and spaces are removed as thousands separators, so "12.345" and "12 345" both
            // become 12345. A comma stays, so "12,345" fails to parse.
            string rohlesung = TxtSignatur.Text.Trim().Replace(".", "").Replace(" ", "");
            if (rohlesung.Length == 0)
            {
                TxtZerlegeMeldung.Text = "Bitte den abgelesenen Clusterwert eingeben.";
                return;
            }
            // Values beyond the int range also fail here and get the "keine Zahl" message.
            if (!int.TryParse(rohlesung, NumberStyles.Integer, CultureInfo.InvariantCulture, out int ablesung))
            {
                TxtZerlegeMeldung.Text = "'" + TxtSignatur.Text.Trim() + "' ist keine Zahl.";
                return;
            }

            int toleranz = TagVon(CmbToleranz, 0);
            DeutungsErgebnis ergebnis = SignatureIdentifier.Deute(k, ablesung, kontext, ort, toleranz);

            if (ergebnis.Status == DeutungsStatus.KeineDaten)
            {
                TxtZerlegeMeldung.Text = $"Fuer '{KontextName(kontext)}' sind keine Signaturen hinterlegt.";
                return;
            }

            if (!ergebnis.HatTreffer)
            {
                TxtZerlegeKopf.Text = "ERGEBNIS - KEIN GUELTIGER CLUSTERWERT";
                // Lists the nearest possible values from the result if there are any.
                TxtZerlegeMeldung.Text = $"{ablesung} geht durch keine Basissignatur glatt auf - "
                    + "einen solchen Cluster kann es nicht geben."
                    + (ergebnis.NaechsteWerte.Count > 0
                        ? "  Naechstliegende moegliche Werte: " + string.Join(", ", ergebnis.NaechsteWerte) + "."
                        : "");
                return;
            }

            Brush akzent = (Brush)TryFindResource("Accent") ?? Brushes.Aqua;
            Brush gedimmt = (Brush)TryFindResource("TextDim") ?? Brushes.Gray;

            foreach (Treffer t in ergebnis.Treffer)
            {
                string ortsText;
                Brush ortsFarbe;
                // AmOrt has three states: null when no site filters, true when the ore occurs at
                // the site, false when it does not. Each state has its own text and colour.
                if (!t.AmOrt.HasValue)
                {
                    ortsText = ""; ortsFarbe = gedimmt;
                }
                else if (t.AmOrt.Value)
                {
                    ortsText = "kommt an " + ort.Name + " vor" + (t.Chance is double c ? " (" + Prozent(c) + ")" : "");
                    ortsFarbe = akzent;
                }
                else
                {
                    ortsText = "kommt an " + ort.Name + " NICHT vor - Wert vermutlich woanders abgelesen";
                    ortsFarbe = gedimmt;
                }

                _loesungen.Add(new LoesungZeile
                {
                    Beschreibung = t.Beschreibung,
                    Nebentext = $"{t.Knoten}x Basis {t.Basis} - {Seltenheit.Anzeige(t.Tier)}, "
                                + $"hoechstens {Seltenheit.MaxBrocken(t.Tier)} Brocken"
                                + (t.Signatur == ablesung ? "" : $" - ergibt {t.Signatur}"),
                    SignaturText = t.Signatur.ToString("N0", CultureInfo.CurrentCulture),
                    OrtText = ortsText,
                    OrtFarbe = ortsFarbe,
                });
            }

            int amOrt = ergebnis.AmOrt.Count;
            TxtZerlegeKopf.Text = ergebnis.Treffer.Count == 1
                ? "ERGEBNIS - EINDEUTIG"
                : $"ERGEBNIS - {ergebnis.Treffer.Count} MOEGLICHKEITEN";
            // With several matches and a site, the message adds how many occur there. For example,
            // 3 matches with 1 at the site gives "passt auf 3 Erze, davon 1 an ...".
            TxtZerlegeMeldung.Text = ergebnis.Treffer.Count == 1
                ? $"{ablesung} kann nur eines sein."
                : $"{ablesung} passt auf {ergebnis.Treffer.Count} Erze"
                  + (ort == null ? ". Ein Ort als Filter grenzt das ein."
                      : amOrt > 0 ? $", davon {amOrt} an {ort.Name}." : $" - keines davon kommt an {ort.Name} vor.");
        }

        // ---------------------------------------------------------------- Overlay

        private void Hud_Click(object sender, RoutedEventArgs e)
        {
            if (!_bereit) { return; }
            // An indeterminate checkbox counts as off. The setting is saved, the callback runs,
            // and the overlay is asked to redraw.
            _einst.HudAn = ChkHud.IsChecked ?? false;
            _hudGeaendert?.Invoke();
            _host.InvalidateOverlay();
        }

        // ---------------------------------------------------------------- Fussleiste

        private async void Aktualisieren_Click(object sender, RoutedEventArgs e)
        {
            BtnAktualisieren.IsEnabled = false;
            TxtDatenstand.Text = "Pruefe auf neue Daten ...";
            try { await _daten.AktualisierenAsync(); }
            catch (Exception ex) { _host.LogError("OreScout: Abgleich fehlgeschlagen.", ex); }
            finally
            {
                BtnAktualisieren.IsEnabled = true;
                // Neuaufbau also replaces the "Pruefe auf neue Daten" text set above.
                Neuaufbau();
                // Appended after Neuaufbau, because Neuaufbau rewrites the footer text. Without a
                // catalog Neuaufbau already shows the error.
                if (Katalog != null && _daten.Zustand.LetzterFehler is { } fehler)
                {
                    TxtDatenstand.Text += "  -  " + fehler;
                }
            }
        }

        /// <summary>
        /// A second click brings the open help window to the front instead of opening another. If
        /// it cannot be created, the field is reset and the error logged.
        /// </summary>
        private void Hilfe_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_hilfe != null)
                {
                    _hilfe.Activate();
                    return;
                }
                // With this window as Owner, the help window stays above it and closes with it.
                _hilfe = new HilfeWindow(_host) { Owner = this };
                _hilfe.Closed += (_, _) => _hilfe = null;
                _hilfe.Show();
            }
            catch (Exception ex)
            {
                _hilfe = null;
                _host.LogError("OreScout: Anleitung konnte nicht geoeffnet werden.", ex);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        // ---------------------------------------------------------------- Anzeige

        private static string Prozent(double wert) => wert.ToString("0.##", CultureInfo.CurrentCulture) + " %";

        /// <summary>
        /// Translates context keys into display names. Unknown keys are shown as they are, and null
        /// or empty becomes "ohne Kontext".
        /// </summary>
        private static string KontextName(string kontext) => kontext switch
        {
            "asteroid" => "Asteroid",
            "surface" => "Oberflaeche",
            "fps" => "FPS (Handabbau)",
            "vehicle" => "Fahrzeug",
            "" or null => "ohne Kontext",
            _ => kontext,
        };

        /// <summary>
        /// Translates tier keys into German labels. Unknown keys pass through, and null or empty
        /// gives an empty string.
        /// </summary>
        private static string TierName(string tier) => tier switch
        {
            "legendary" => "legendaer",
            "epic" => "episch",
            "rare" => "selten",
            "uncommon" => "ungewoehnlich",
            "common" => "haeufig",
            "fps" => "Handabbau",
            "" or null => "",
            _ => tier,
        };

        /// <summary>
        /// Translates site type keys for display. Unknown keys are shown as they are, and null or
        /// empty gives an empty string.
        /// </summary>
        private static string TypName(string typ) => typ switch
        {
            "moon" => "Mond",
            "planet" => "Planet",
            "asteroid_belt" => "Asteroidenguertel",
            "asteroid_cluster" => "Asteroidenfeld",
            "lagrange_field" => "Lagrange-Feld",
            "ring" => "Ring",
            "mission_location" => "Missionsort",
            "hathor" => "Hathor",
            "" or null => "",
            _ => typ,
        };

        // ---------------------------------------------------------------- Zeilen

        public sealed class ErzZeile
        {
            public string Schluessel { get; init; } = "";
            public string Anzeige { get; init; } = "";
            public string Nebentext { get; init; } = "";
            public string MerkGlyph { get; init; } = "";
            public Brush MerkFarbe { get; init; } = Brushes.Transparent;
            public override string ToString() => Anzeige;
        }

        /// <summary>
        /// An empty Id marks the "no site" entry in the decomposer combo box. ToString returns the
        /// display text for that box.
        /// </summary>
        public sealed class OrtZeile
        {
            public string Id { get; init; } = "";
            public string Anzeige { get; init; } = "";
            public string Nebentext { get; init; } = "";
            public override string ToString() => Anzeige;
        }

        public sealed class StaffelZeile
        {
            public string BrockenText { get; init; } = "";
            public string Signatur { get; init; } = "";
        }

        /// <summary>
        /// One block per signal group: a header line plus one row per fragment count.
        /// </summary>
        public sealed class SignaturZeile
        {
            public string Kopf { get; init; } = "";
            public List<StaffelZeile> Zeilen { get; init; } = new();
        }

        public sealed class ErzOrtZeile
        {
            public string OrtName { get; init; } = "";
            public string ChanceText { get; init; } = "";
        }

        /// <summary>
        /// QuelleTip holds the tooltip that explains whether the value was measured in the game or
        /// derived from game data.
        /// </summary>
        public sealed class VorkommenZeile
        {
            public string ErzName { get; init; } = "";
            public string ChanceText { get; init; } = "";
            public string SignaturText { get; init; } = "";
            public string QuelleText { get; init; } = "";
            public string QuelleTip { get; init; } = "";
        }

        /// <summary>
        /// OrtFarbe is the accent colour when the ore occurs at the chosen site and the dimmed
        /// colour otherwise.
        /// </summary>
        public sealed class LoesungZeile
        {
            public string Beschreibung { get; init; } = "";
            public string Nebentext { get; init; } = "";
            public string SignaturText { get; init; } = "";
            public string OrtText { get; init; } = "";
            public Brush OrtFarbe { get; init; } = Brushes.Gray;
        }
    }
}
