/*
 * Holds the connector's interface text as static lookup tables, with no methods in this file.
 * Translations maps a text key such as "login_button" to an inner dictionary from a language code
 * to the display string. CurrentLanguage holds the code that is meant to pick the inner entry.
 * LanguageFlags maps the same codes to a flag code. Every table is built once, when the type is
 * first used. Callers choose a key, then index the inner dictionary with CurrentLanguage, and pass
 * the result to string.Format when the text holds numbered placeholders.
 */
using System.Collections.Generic;

namespace GardaBex.App;

internal static partial class Lang
{
    /// <summary>
    /// Active language code, "fr" by default. It is a plain mutable static field with no locking
    /// and no check that the code exists in Translations or LanguageFlags. It should hold one of
    /// the ten codes used as keys below, compared case-sensitively, so "FR" or "en-US" matches no
    /// entry. Every Translations entry carries "fr" and "en", but many carry only a subset of the
    /// ten codes. With "pl" selected, for example, "btn_diagnostic" has no inner entry, so the
    /// Dictionary indexer throws KeyNotFoundException while TryGetValue returns false.
    /// </summary>
    public static string CurrentLanguage = "fr";

    /// <summary>
    /// Maps each of the ten supported language codes to a flag code. Most values repeat the key,
    /// but two differ: "en" maps to "gb" and "da" maps to "dk", so a language code cannot stand in
    /// for the flag value. Because the initializer calls Add, a repeated key would throw during
    /// type initialization, surfacing as TypeInitializationException on first use of Lang. The
    /// field is readonly, but that only fixes the reference and the entries themselves can still be
    /// changed.
    /// </summary>
    public static readonly Dictionary<string, string> LanguageFlags = new()
    {
        { "fr", "fr" },
        { "en", "gb" },
        { "es", "es" },
        { "it", "it" },
        { "de", "de" },
        { "nl", "nl" },
        { "da", "dk" },
        { "pt", "pt" },
        { "pl", "pl" },
        { "sk", "sk" }
    };

    public static readonly Dictionary<string, Dictionary<string, string>> Translations = new()
    {
        {
            "pilot_name_label", new()
            {
                { "fr", "NOM DU PILOTE" },
                { "en", "DRIVER NAME" },
                { "es", "NOMBRE DEL PILOTO" },
                { "it", "NOME DEL PILOTA" },
                { "de", "FAHRERNAME" },
                { "nl", "NAAM VAN DE COUREUR" },
                { "da", "KØRERNAVN" },
                { "pt", "NOME DO PILOTO" },
                { "pl", "NAZWA KIEROWCY" },
                { "sk", "MENO JAZDCA" }
            }
        },
        {
            "password_label", new()
            {
                { "fr", "MOT DE PASSE" },
                { "en", "PASSWORD" },
                { "es", "CONTRASEÑA" },
                { "it", "PASSWORD" },
                { "de", "PASSWORT" },
                { "nl", "WACHTWOORD" },
                { "da", "ADGANGSKODE" },
                { "pt", "PALAVRA-PASSE" },
                { "pl", "HASŁO" },
                { "sk", "HESLO" }
            }
        },
        {
            "login_button", new()
            {
                { "fr", "SE CONNECTER" },
                { "en", "LOG IN" },
                { "es", "INICIAR SESIÓN" },
                { "it", "ACCEDI" },
                { "de", "ANMELDEN" },
                { "nl", "INLOGGEN" },
                { "da", "LOG IND" },
                { "pt", "ENTRAR" },
                { "pl", "ZALOGUJ SIĘ" },
                { "sk", "PRIHLÁSIŤ SA" }
            }
        },
        {
            "logging_in", new()
            {
                { "fr", "CONNEXION..." },
                { "en", "LOGGING IN..." },
                { "es", "CONECTANDO..." },
                { "it", "ACCESSO..." },
                { "de", "ANMELDUNG..." },
                { "nl", "INLOGGEN..." },
                { "da", "LOGGER IND..." },
                { "pt", "A ENTRAR..." },
                { "pl", "LOGOWANIE..." },
                { "sk", "PRIHLASOVANIE..." }
            }
        },
        {
            "disconnected", new()
            {
                { "fr", "Déconnecté" },
                { "en", "Disconnected" },
                { "es", "Desconectado" },
                { "it", "Disconnesso" },
                { "de", "Getrennt" },
                { "nl", "Niet verbonden" },
                { "da", "Afbrudt" },
                { "pt", "Desconectado" },
                { "pl", "Rozłączony" },
                { "sk", "Odpojený" }
            }
        },
        {
            "connected", new()
            {
                { "fr", "Connecté" },
                { "en", "Connected" },
                { "es", "Conectado" },
                { "it", "Connesso" },
                { "de", "Verbunden" },
                { "nl", "Verbonden" },
                { "da", "Forbundet" },
                { "pt", "Conectado" },
                { "pl", "Połączony" },
                { "sk", "Pripojený" }
            }
        },
        {
            "please_login", new()
            {
                { "fr", "Connectez-vous" },
                { "en", "Please log in" },
                { "es", "Inicie sesión" },
                { "it", "Effettua l'accesso" },
                { "de", "Bitte anmelden" },
                { "nl", "Log in" },
                { "da", "Log venligst ind" },
                { "pt", "Faça login" },
                { "pl", "Zaloguj się" },
                { "sk", "Prihláste sa" }
            }
        },
        {
            "waiting_track", new()
            {
                { "fr", "En attente d'accès au circuit..." },
                { "en", "Waiting for track access..." },
                { "es", "Esperando acceso al circuito..." },
                { "it", "In attesa di accesso al circuito..." },
                { "de", "Warten auf Streckenzugang..." },
                { "nl", "Wachten op toegang tot het circuit..." },
                { "da", "Venter på adgang til banen..." },
                { "pt", "A aguardar acesso ao circuito..." },
                { "pl", "Oczekiwanie na dostęp do toru..." },
                { "sk", "Čakanie na prístup na okruh..." }
            }
        },
        {
            "connector_ready", new()
            {
                { "fr", "Connecteur prêt - Lancez LMU" },
                { "en", "Connector ready - Launch LMU" },
                { "es", "Conector listo - Inicie LMU" },
                { "it", "Connettore pronto - Avvia LMU" },
                { "de", "Connector bereit - LMU starten" },
                { "nl", "Connector gereed - Start LMU" },
                { "da", "Connector klar - Start LMU" },
                { "pt", "Conector pronto - Inicie o LMU" },
                { "pl", "Łącznik gotowy - Uruchom LMU" },
                { "sk", "Konektor pripravený - Spustite LMU" }
            }
        },
        {
            "waiting_lmu", new()
            {
                { "fr", "En attente de Le Mans Ultimate..." },
                { "en", "Waiting for Le Mans Ultimate..." },
                { "es", "Esperando Le Mans Ultimate..." },
                { "it", "In attesa di Le Mans Ultimate..." },
                { "de", "Warten auf Le Mans Ultimate..." },
                { "nl", "Wachten op Le Mans Ultimate..." },
                { "da", "Venter på Le Mans Ultimate..." },
                { "pt", "A aguardar Le Mans Ultimate..." },
                { "pl", "Oczekiwanie na Le Mans Ultimate..." },
                { "sk", "Čakanie na Le Mans Ultimate..." }
            }
        },
        {
            "lmu_connected", new()
            {
                { "fr", "LMU connecté" },
                { "en", "LMU connected" },
                { "es", "LMU conectado" },
                { "it", "LMU connesso" },
                { "de", "LMU verbunden" },
                { "nl", "LMU verbonden" },
                { "da", "LMU forbundet" },
                { "pt", "LMU conectado" },
                { "pl", "LMU połączone" },
                { "sk", "LMU pripojené" }
            }
        },
        {
            "start_button", new()
            {
                { "fr", "DÉMARRER" },
                { "en", "START" },
                { "es", "INICIAR" },
                { "it", "AVVIA" },
                { "de", "STARTEN" },
                { "nl", "STARTEN" },
                { "da", "START" },
                { "pt", "INICIAR" },
                { "pl", "START" },
                { "sk", "ŠTART" }
            }
        },
        {
            "stop_button", new()
            {
                { "fr", "ARRÊTER" },
                { "en", "STOP" },
                { "es", "DETENER" },
                { "it", "FERMA" },
                { "de", "STOPPEN" },
                { "nl", "STOPPEN" },
                { "da", "STOP" },
                { "pt", "PARAR" },
                { "pl", "STOP" },
                { "sk", "ZASTAVIŤ" }
            }
        },
        {
            "download_button", new()
            {
                { "fr", "TÉLÉCHARGER" },
                { "en", "DOWNLOAD" },
                { "es", "DESCARGAR" },
                { "it", "SCARICA" },
                { "de", "HERUNTERLADEN" },
                { "nl", "DOWNLOADEN" },
                { "da", "DOWNLOAD" },
                { "pt", "TRANSFERIR" },
                { "pl", "POBIERZ" },
                { "sk", "STIAHNUŤ" }
            }
        },
        {
            "copy", new()
            {
                { "fr", "Copier" },
                { "en", "Copy" },
                { "es", "Copiar" },
                { "it", "Copia" },
                { "de", "Kopieren" },
                { "nl", "Kopiëren" },
                { "da", "Kopiér" },
                { "pt", "Copiar" },
                { "pl", "Kopiuj" },
                { "sk", "Kopírovať" }
            }
        },
        {
            "new_version_available", new()
            {
                { "fr", "Nouvelle version disponible!" },
                { "en", "New version available!" },
                { "es", "¡Nueva versión disponible!" },
                { "it", "Nuova versione disponibile!" },
                { "de", "Neue Version verfügbar!" },
                { "nl", "Nieuwe versie beschikbaar!" },
                { "da", "Ny version tilgængelig!" },
                { "pt", "Nova versão disponível!" },
                { "pl", "Nowa wersja dostępna!" },
                { "sk", "Nová verzia dostupná!" }
            }
        },
        {
            "new_version_x", new()
            {
                { "fr", "Nouvelle version {0} disponible!" },
                { "en", "New version {0} available!" },
                { "es", "¡Nueva versión {0} disponible!" },
                { "it", "Nuova versione {0} disponibile!" },
                { "de", "Neue Version {0} verfügbar!" },
                { "nl", "Nieuwe versie {0} beschikbaar!" },
                { "da", "Ny version {0} tilgængelig!" },
                { "pt", "Nova versão {0} disponível!" },
                { "pl", "Nowa wersja {0} dostępna!" },
                { "sk", "Nová verzia {0} dostupná!" }
            }
        },
        {
            "overlay_streamer", new()
            {
                { "fr", "OVERLAY STREAMER" },
                { "en", "STREAMER OVERLAY" },
                { "es", "OVERLAY STREAMER" },
                { "it", "OVERLAY STREAMER" },
                { "de", "STREAMER OVERLAY" },
                { "nl", "STREAMER OVERLAY" },
                { "da", "STREAMER OVERLAY" },
                { "pt", "OVERLAY STREAMER" },
                { "pl", "OVERLAY STREAMER" },
                { "sk", "OVERLAY STREAMER" }
            }
        },
        {
            "overlay_leaderboard", new()
            {
                { "fr", "OVERLAY CLASSEMENT CHRONOS" },
                { "en", "LAP TIMES LEADERBOARD OVERLAY" },
                { "es", "OVERLAY CLASIFICACIÓN CRONOS" },
                { "it", "OVERLAY CLASSIFICA TEMPI" },
                { "de", "RUNDENZEITEN-RANGLISTE OVERLAY" },
                { "nl", "RONDETIJDEN RANGLIJST OVERLAY" },
                { "da", "OMGANGSTIDER RANGLISTE OVERLAY" },
                { "pt", "OVERLAY CLASSIFICAÇÃO DE TEMPOS" },
                { "pl", "OVERLAY RANKING CZASÓW" },
                { "sk", "OVERLAY REBRÍČEK ČASOV" }
            }
        },
        {
            "overlay_career", new()
            {
                { "fr", "OVERLAY CARRIÈRE" },
                { "en", "CAREER OVERLAY" },
                { "es", "OVERLAY CARRERA" },
                { "it", "OVERLAY CARRIERA" },
                { "de", "KARRIERE OVERLAY" },
                { "nl", "CARRIÈRE OVERLAY" },
                { "da", "KARRIERE OVERLAY" },
                { "pt", "OVERLAY CARREIRA" },
                { "pl", "OVERLAY KARIERY" },
                { "sk", "OVERLAY KARIÉRA" }
            }
        },
        {
            "enable_overlay", new()
            {
                { "fr", "Activer l'overlay" },
                { "en", "Enable overlay" },
                { "es", "Activar overlay" },
                { "it", "Attiva overlay" },
                { "de", "Overlay aktivieren" },
                { "nl", "Overlay inschakelen" },
                { "da", "Aktivér overlay" },
                { "pt", "Ativar overlay" },
                { "pl", "Włącz overlay" },
                { "sk", "Zapnúť overlay" }
            }
        },
        {
            "enable_leaderboard", new()
            {
                { "fr", "Activer le classement" },
                { "en", "Enable leaderboard" },
                { "es", "Activar clasificación" },
                { "it", "Attiva classifica" },
                { "de", "Rangliste aktivieren" },
                { "nl", "Ranglijst inschakelen" },
                { "da", "Aktivér rangliste" },
                { "pt", "Ativar classificação" },
                { "pl", "Włącz ranking" },
                { "sk", "Zapnúť rebríček" }
            }
        },
        {
            "enable_career", new()
            {
                { "fr", "Afficher la carrière" },
                { "en", "Show career" },
                { "es", "Mostrar carrera" },
                { "it", "Mostra carriera" },
                { "de", "Karriere anzeigen" },
                { "nl", "Carrière weergeven" },
                { "da", "Vis karriere" },
                { "pt", "Mostrar carreira" },
                { "pl", "Pokaż karierę" },
                { "sk", "Zobraziť kariéru" }
            }
        },
        {
            "overlay_delta_cover", new()
            {
                { "fr", "CACHE DELTA" },
                { "en", "DELTA COVER" },
                { "es", "OCULTAR DELTA" },
                { "it", "COPERTURA DELTA" },
                { "de", "DELTA ABDECKUNG" },
                { "nl", "DELTA DEKKING" },
                { "da", "DELTA DÆKNING" },
                { "pt", "COBERTURA DELTA" },
                { "pl", "POKRYWA DELTA" },
                { "sk", "KRYTIE DELTA" }
            }
        },
        {
            "overlay_race_control", new()
            {
                { "fr", "DORLERIO CONTROL" },
                { "en", "DORLERIO CONTROL" },
                { "es", "DORLERIO CONTROL" },
                { "it", "DORLERIO CONTROL" },
                { "de", "DORLERIO CONTROL" },
                { "nl", "DORLERIO CONTROL" },
                { "da", "DORLERIO CONTROL" },
                { "pt", "DORLERIO CONTROL" },
                { "pl", "DORLERIO CONTROL" },
                { "sk", "DORLERIO CONTROL" }
            }
        },
        {
            "enable_delta_cover", new()
            {
                { "fr", "Cacher le delta du jeu" },
                { "en", "Hide game delta" },
                { "es", "Ocultar delta del juego" },
                { "it", "Nascondi delta gioco" },
                { "de", "Spiel-Delta ausblenden" },
                { "nl", "Spel-delta verbergen" },
                { "da", "Skjul spil-delta" },
                { "pt", "Esconder delta do jogo" },
                { "pl", "Ukryj deltę gry" },
                { "sk", "Skryť herný delta" }
            }
        },
        {
            "size", new()
            {
                { "fr", "Taille" },
                { "en", "Size" },
                { "es", "Tamaño" },
                { "it", "Dimensione" },
                { "de", "Größe" },
                { "nl", "Grootte" },
                { "da", "Størrelse" },
                { "pt", "Tamanho" },
                { "pl", "Rozmiar" },
                { "sk", "Veľkosť" }
            }
        },
        {
            "color", new()
            {
                { "fr", "Couleur" },
                { "en", "Color" },
                { "es", "Color" },
                { "it", "Colore" },
                { "de", "Farbe" },
                { "nl", "Kleur" },
                { "da", "Farve" },
                { "pt", "Cor" },
                { "pl", "Kolor" },
                { "sk", "Farba" }
            }
        },
        {
            "opacity", new()
            {
                { "fr", "Opacité" },
                { "en", "Opacity" },
                { "es", "Opacidad" },
                { "it", "Opacità" },
                { "de", "Deckkraft" },
                { "nl", "Dekking" },
                { "da", "Gennemsigtighed" },
                { "pt", "Opacidade" },
                { "pl", "Przezroczystość" },
                { "sk", "Priehľadnosť" }
            }
        },
        {
            "overlays_streamer", new()
            {
                { "fr", "Overlays Streamer" },
                { "en", "Streamer Overlays" },
                { "es", "Overlays Streamer" },
                { "it", "Overlay Streamer" },
                { "de", "Streamer Overlays" },
                { "nl", "Streamer Overlays" },
                { "da", "Streamer Overlays" },
                { "pt", "Overlays Streamer" },
                { "pl", "Overlay Streamer" },
                { "sk", "Overlay Streamer" }
            }
        },
        {
            "overlays_open_champ", new()
            {
                { "fr", "Overlays Open/Champ" },
                { "en", "Open/Champ Overlays" },
                { "es", "Overlays Open/Champ" },
                { "it", "Overlay Open/Champ" },
                { "de", "Open/Champ Overlays" },
                { "nl", "Open/Champ Overlays" },
                { "da", "Open/Champ Overlays" },
                { "pt", "Overlays Open/Champ" },
                { "pl", "Overlay Open/Champ" },
                { "sk", "Overlay Open/Champ" }
            }
        },
        {
            "overlay_connection", new()
            {
                { "fr", "INDICATEUR CONNEXION" },
                { "en", "CONNECTION INDICATOR" },
                { "es", "INDICADOR CONEXIÓN" },
                { "it", "INDICATORE CONNESSIONE" },
                { "de", "VERBINDUNGSANZEIGE" },
                { "nl", "VERBINDINGSINDICATOR" },
                { "da", "FORBINDELSESINDIKATOR" },
                { "pt", "INDICADOR CONEXÃO" },
                { "pl", "WSKAŹNIK POŁĄCZENIA" },
                { "sk", "INDIKÁTOR PRIPOJENIA" }
            }
        },
        {
            "checkin_button", new()
            {
                { "fr", "CHECK-IN" },
                { "en", "CHECK-IN" },
                { "es", "CHECK-IN" },
                { "it", "CHECK-IN" },
                { "de", "CHECK-IN" },
                { "nl", "CHECK-IN" },
                { "da", "CHECK-IN" },
                { "pt", "CHECK-IN" },
                { "pl", "CHECK-IN" },
                { "sk", "CHECK-IN" }
            }
        },
        {
            "checkin_status_waiting", new()
            {
                { "fr", "En attente de course live..." },
                { "en", "Waiting for live race..." },
                { "es", "Esperando carrera en vivo..." },
                { "it", "In attesa di gara live..." },
                { "de", "Warten auf Live-Rennen..." },
                { "nl", "Wachten op live race..." },
                { "da", "Venter på live løb..." },
                { "pt", "Aguardando corrida ao vivo..." },
                { "pl", "Oczekiwanie na wyścig..." },
                { "sk", "Čakanie na preteky..." }
            }
        },
        {
            "checkin_status_ok", new()
            {
                { "fr", "Connecté à la direction de course" },
                { "en", "Connected to race control" },
                { "es", "Conectado al control de carrera" },
                { "it", "Connesso alla direzione gara" },
                { "de", "Mit Rennleitung verbunden" },
                { "nl", "Verbonden met wedstrijdleiding" },
                { "da", "Forbundet til race kontrol" },
                { "pt", "Conectado ao controle de corrida" },
                { "pl", "Połączono z kontrolą wyścigu" },
                { "sk", "Pripojené k riadeniu pretekov" }
            }
        },
        {
            "laps_recorded", new()
            {
                { "fr", "Tours enregistrés: {0}" },
                { "en", "Laps recorded: {0}" },
                { "es", "Vueltas registradas: {0}" },
                { "it", "Giri registrati: {0}" },
                { "de", "Aufgezeichnete Runden: {0}" },
                { "nl", "Geregistreerde rondes: {0}" },
                { "da", "Registrerede omgange: {0}" },
                { "pt", "Voltas registadas: {0}" },
                { "pl", "Zarejestrowane okrążenia: {0}" },
                { "sk", "Zaznamenané kolá: {0}" }
            }
        },
        {
            "record", new()
            {
                { "fr", "Record: {0}" },
                { "en", "Record: {0}" },
                { "es", "Récord: {0}" },
                { "it", "Record: {0}" },
                { "de", "Rekord: {0}" },
                { "nl", "Record: {0}" },
                { "da", "Rekord: {0}" },
                { "pt", "Recorde: {0}" },
                { "pl", "Rekord: {0}" },
                { "sk", "Rekord: {0}" }
            }
        },
        {
            "record_category", new()
            {
                { "fr", "RECORD CATÉGORIE!" },
                { "en", "CATEGORY RECORD!" },
                { "es", "¡RÉCORD DE CATEGORÍA!" },
                { "it", "RECORD CATEGORIA!" },
                { "de", "KATEGORIEREKORD!" },
                { "nl", "CATEGORIE RECORD!" },
                { "da", "KATEGORIREKORD!" },
                { "pt", "RECORDE DA CATEGORIA!" },
                { "pl", "REKORD KATEGORII!" },
                { "sk", "REKORD KATEGÓRIE!" }
            }
        },
        {
            "record_car", new()
            {
                { "fr", "RECORD VOITURE!" },
                { "en", "CAR RECORD!" },
                { "es", "¡RÉCORD DE COCHE!" },
                { "it", "RECORD AUTO!" },
                { "de", "FAHRZEUGREKORD!" },
                { "nl", "AUTORECORD!" },
                { "da", "BILREKORD!" },
                { "pt", "RECORDE DO CARRO!" },
                { "pl", "REKORD SAMOCHODU!" },
                { "sk", "REKORD AUTA!" }
            }
        },
        {
            "record_personal", new()
            {
                { "fr", "RECORD PERSO!" },
                { "en", "PERSONAL BEST!" },
                { "es", "¡RÉCORD PERSONAL!" },
                { "it", "RECORD PERSONALE!" },
                { "de", "PERSÖNLICHER REKORD!" },
                { "nl", "PERSOONLIJK RECORD!" },
                { "da", "PERSONLIG REKORD!" },
                { "pt", "RECORDE PESSOAL!" },
                { "pl", "REKORD OSOBISTY!" },
                { "sk", "OSOBNÝ REKORD!" }
            }
        },
        {
            "waiting_data", new()
            {
                { "fr", "Constat: En attente de données..." },
                { "en", "Status: Waiting for data..." },
                { "es", "Estado: Esperando datos..." },
                { "it", "Stato: In attesa di dati..." },
                { "de", "Status: Warten auf Daten..." },
                { "nl", "Status: Wachten op gegevens..." },
                { "da", "Status: Venter på data..." },
                { "pt", "Estado: A aguardar dados..." },
                { "pl", "Status: Oczekiwanie na dane..." },
                { "sk", "Stav: Čakanie na dáta..." }
            }
        },
        {
            "waiting_first_lap", new()
            {
                { "fr", "Constat: En attente du premier tour valide..." },
                { "en", "Status: Waiting for first valid lap..." },
                { "es", "Estado: Esperando primera vuelta válida..." },
                { "it", "Stato: In attesa del primo giro valido..." },
                { "de", "Status: Warten auf erste gültige Runde..." },
                { "nl", "Status: Wachten op eerste geldige ronde..." },
                { "da", "Status: Venter på første gyldige omgang..." },
                { "pt", "Estado: A aguardar a primeira volta válida..." },
                { "pl", "Status: Oczekiwanie na pierwsze ważne okrążenie..." },
                { "sk", "Stav: Čakanie na prvé platné kolo..." }
            }
        },
        {
            "limiting_sector", new()
            {
                { "fr", "Secteur limitant: S{0}" },
                { "en", "Limiting sector: S{0}" },
                { "es", "Sector limitante: S{0}" },
                { "it", "Settore limitante: S{0}" },
                { "de", "Limitierender Sektor: S{0}" },
                { "nl", "Beperkende sector: S{0}" },
                { "da", "Begrænsende sektor: S{0}" },
                { "pt", "Sector limitante: S{0}" },
                { "pl", "Sektor ograniczający: S{0}" },
                { "sk", "Obmedzujúci sektor: S{0}" }
            }
        },
        {
            "browse", new()
            {
                { "fr", "Parcourir" },
                { "en", "Browse" },
                { "es", "Examinar" },
                { "it", "Sfoglia" },
                { "de", "Durchsuchen" },
                { "nl", "Bladeren" },
                { "da", "Gennemse" },
                { "pt", "Procurar" },
                { "pl", "Przeglądaj" },
                { "sk", "Prehľadávať" }
            }
        },
        {
            "lmu_path", new()
            {
                { "fr", "Chemin LMU" },
                { "en", "LMU Path" },
                { "es", "Ruta LMU" },
                { "it", "Percorso LMU" },
                { "de", "LMU Pfad" },
                { "nl", "LMU Pad" },
                { "da", "LMU Sti" },
                { "pt", "Caminho LMU" },
                { "pl", "Ścieżka LMU" },
                { "sk", "Cesta LMU" }
            }
        },
        {
            "path_config", new()
            {
                { "fr", "Configuration Chemin LMU" },
                { "en", "LMU Path Configuration" },
                { "es", "Configuración Ruta LMU" },
                { "it", "Configurazione Percorso LMU" },
                { "de", "LMU Pfad Konfiguration" },
                { "nl", "LMU Pad Configuratie" },
                { "da", "LMU Sti Konfiguration" },
                { "pt", "Configuração do Caminho LMU" },
                { "pl", "Konfiguracja Ścieżki LMU" },
                { "sk", "Konfigurácia Cesty LMU" }
            }
        },
        {
            "auto_start_label", new()
            {
                { "fr", "Démarrer avec Windows et se connecter automatiquement à LMU" },
                { "en", "Start with Windows and auto-connect to LMU" },
                { "es", "Iniciar con Windows y conectar automáticamente a LMU" },
                { "it", "Avvia con Windows e connetti automaticamente a LMU" },
                { "de", "Mit Windows starten und automatisch mit LMU verbinden" },
                { "nl", "Starten met Windows en automatisch verbinden met LMU" },
                { "da", "Start med Windows og opret automatisk forbindelse til LMU" },
                { "pt", "Iniciar com o Windows e conectar automaticamente ao LMU" },
                { "pl", "Uruchom z Windows i automatycznie połącz z LMU" },
                { "sk", "Spustiť s Windows a automaticky sa pripojiť k LMU" }
            }
        },
        {
            "auto_start_waiting", new()
            {
                { "fr", "En attente de LMU..." },
                { "en", "Waiting for LMU..." },
                { "es", "Esperando LMU..." },
                { "it", "In attesa di LMU..." },
                { "de", "Warten auf LMU..." },
                { "nl", "Wachten op LMU..." },
                { "da", "Venter på LMU..." },
                { "pt", "A aguardar LMU..." },
                { "pl", "Oczekiwanie na LMU..." },
                { "sk", "Čakanie na LMU..." }
            }
        },
        {
            "sound_volume_label", new()
            {
                { "fr", "Volume des bips" },
                { "en", "Beep volume" },
                { "es", "Volumen de pitidos" },
                { "it", "Volume dei bip" },
                { "de", "Piepton-Lautstärke" },
                { "nl", "Piepvolume" },
                { "da", "Biplydstyrke" },
                { "pt", "Volume dos sinais" },
                { "pl", "Głośność sygnału" },
                { "sk", "Hlasitosť pípnutia" }
            }
        },
        {
            "tray_open", new()
            {
                { "fr", "Ouvrir le connecteur" },
                { "en", "Open connector" },
                { "es", "Abrir conector" },
                { "it", "Apri connettore" },
                { "de", "Connector öffnen" },
                { "nl", "Connector openen" },
                { "da", "Åbn connector" },
                { "pt", "Abrir conector" },
                { "pl", "Otwórz łącznik" },
                { "sk", "Otvoriť konektor" }
            }
        },
        {
            "tray_quit", new()
            {
                { "fr", "Quitter" },
                { "en", "Quit" },
                { "es", "Salir" },
                { "it", "Esci" },
                { "de", "Beenden" },
                { "nl", "Afsluiten" },
                { "da", "Afslut" },
                { "pt", "Sair" },
                { "pl", "Wyjdź" },
                { "sk", "Ukončiť" }
            }
        },
        {
            "tray_recording_active", new()
            {
                { "fr", "Enregistrement actif ! Vos tours seront sauvegardés automatiquement." },
                { "en", "Recording active! Your laps will be saved automatically." },
                { "es", "¡Grabación activa! Tus vueltas se guardarán automáticamente." },
                { "it", "Registrazione attiva! I tuoi giri verranno salvati automaticamente." },
                { "de", "Aufnahme aktiv! Ihre Runden werden automatisch gespeichert." },
                { "nl", "Opname actief! Uw rondes worden automatisch opgeslagen." },
                { "da", "Optagelse aktiv! Dine omgange gemmes automatisk." },
                { "pt", "Gravação ativa! As suas voltas serão guardadas automaticamente." },
                { "pl", "Nagrywanie aktywne! Twoje okrążenia zostaną zapisane automatycznie." },
                { "sk", "Nahrávanie aktívne! Vaše kolá budú uložené automaticky." }
            }
        },
        {
            "tray_problem_detected", new()
            {
                { "fr", "Problème détecté - Vérifiez le connecteur" },
                { "en", "Problem detected - Check the connector" },
                { "es", "Problema detectado - Comprueba el conector" },
                { "it", "Problema rilevato - Controlla il connettore" },
                { "de", "Problem erkannt - Überprüfen Sie den Connector" },
                { "nl", "Probleem gedetecteerd - Controleer de connector" },
                { "da", "Problem registreret - Kontrollér connectoren" },
                { "pt", "Problema detetado - Verifique o conector" },
                { "pl", "Wykryto problem - Sprawdź łącznik" },
                { "sk", "Zistený problém - Skontrolujte konektor" }
            }
        },
        {
            "last_lap", new()
            {
                { "fr", "DERNIER CHRONO" },
                { "en", "LAST LAP" },
                { "es", "ÚLTIMA VUELTA" },
                { "it", "ULTIMO GIRO" },
                { "de", "LETZTE RUNDE" },
                { "nl", "LAATSTE RONDE" },
                { "da", "SIDSTE OMGANG" },
                { "pt", "ÚLTIMA VOLTA" },
                { "pl", "OSTATNIE OKRĄŻENIE" },
                { "sk", "POSLEDNÉ KOLO" }
            }
        },
        {
            "session_best", new()
            {
                { "fr", "BEST SEANCE" },
                { "en", "SESSION BEST" },
                { "es", "MEJOR SESIÓN" },
                { "it", "MIGLIOR SESSIONE" },
                { "de", "SESSIONS BEST" },
                { "nl", "SESSIE BEST" },
                { "da", "SESSIONS BEDSTE" },
                { "pt", "MELHOR DA SESSÃO" },
                { "pl", "NAJLEPSZY SESJI" },
                { "sk", "NAJLEPŠÍ RELÁCIE" }
            }
        },
        {
            "category_record", new()
            {
                { "fr", "REC. CAT" },
                { "en", "CAT. REC" },
                { "es", "REC. CAT" },
                { "it", "REC. CAT" },
                { "de", "KAT. REK" },
                { "nl", "CAT. REC" },
                { "da", "KAT. REK" },
                { "pt", "REC. CAT" },
                { "pl", "REK. KAT" },
                { "sk", "REK. KAT" }
            }
        },
        {
            "personal_best_label", new()
            {
                { "fr", "PERSONNEL" },
                { "en", "PERSONAL" },
                { "es", "PERSONAL" },
                { "it", "PERSONALE" },
                { "de", "PERSÖNLICH" },
                { "nl", "PERSOONLIJK" },
                { "da", "PERSONLIG" },
                { "pt", "PESSOAL" },
                { "pl", "OSOBISTY" },
                { "sk", "OSOBNÝ" }
            }
        },
        {
            "leaderboard_title", new()
            {
                { "fr", "CLASSEMENT" },
                { "en", "LEADERBOARD" },
                { "es", "CLASIFICACIÓN" },
                { "it", "CLASSIFICA" },
                { "de", "RANGLISTE" },
                { "nl", "RANGLIJST" },
                { "da", "RANGLISTE" },
                { "pt", "CLASSIFICAÇÃO" },
                { "pl", "RANKING" },
                { "sk", "REBRÍČEK" }
            }
        },
        {
            "career_title", new()
            {
                { "fr", "CARRIÈRE" },
                { "en", "CAREER" },
                { "es", "CARRERA" },
                { "it", "CARRIERA" },
                { "de", "KARRIERE" },
                { "nl", "CARRIÈRE" },
                { "da", "KARRIERE" },
                { "pt", "CARREIRA" },
                { "pl", "KARIERA" },
                { "sk", "KARIÉRA" }
            }
        },
        {
            "official", new()
            {
                { "fr", "Officiel" },
                { "en", "Official" },
                { "es", "Oficial" },
                { "it", "Ufficiale" },
                { "de", "Offiziell" },
                { "nl", "Officieel" },
                { "da", "Officiel" },
                { "pt", "Oficial" },
                { "pl", "Oficjalny" },
                { "sk", "Oficiálny" }
            }
        },
        {
            "unofficial", new()
            {
                { "fr", "Non-officiel" },
                { "en", "Unofficial" },
                { "es", "No oficial" },
                { "it", "Non ufficiale" },
                { "de", "Inoffiziell" },
                { "nl", "Niet-officieel" },
                { "da", "Uofficiel" },
                { "pt", "Não oficial" },
                { "pl", "Nieoficjalny" },
                { "sk", "Neoficiálny" }
            }
        },
        {
            "no_times_recorded", new()
            {
                { "fr", "Aucun chrono enregistré" },
                { "en", "No lap times recorded" },
                { "es", "Sin tiempos registrados" },
                { "it", "Nessun tempo registrato" },
                { "de", "Keine Zeiten aufgezeichnet" },
                { "nl", "Geen rondetijden geregistreerd" },
                { "da", "Ingen omgangstider registreret" },
                { "pt", "Sem tempos registados" },
                { "pl", "Brak zarejestrowanych czasów" },
                { "sk", "Žiadne zaznamenané časy" }
            }
        },
        {
            "test_beeps", new()
            {
                { "fr", "TEST BIPS" },
                { "en", "TEST BEEPS" },
                { "es", "TEST PITIDOS" },
                { "it", "TEST BIP" },
                { "de", "TEST PIEPTÖNE" },
                { "nl", "TEST PIEPTONEN" },
                { "da", "TEST BIPLYD" },
                { "pt", "TESTAR SINAIS" },
                { "pl", "TEST SYGNAŁÓW" },
                { "sk", "TEST PÍPNUTÍ" }
            }
        },
        {
            "error", new()
            {
                { "fr", "Erreur" },
                { "en", "Error" },
                { "es", "Error" },
                { "it", "Errore" },
                { "de", "Fehler" },
                { "nl", "Fout" },
                { "da", "Fejl" },
                { "pt", "Erro" },
                { "pl", "Błąd" },
                { "sk", "Chyba" }
            }
        },
        {
            "error_login_empty", new()
            {
                { "fr", "Veuillez entrer votre nom de pilote et mot de passe." },
                { "en", "Please enter your driver name and password." },
                { "es", "Por favor, introduzca su nombre de piloto y contraseña." },
                { "it", "Inserisci il nome del pilota e la password." },
                { "de", "Bitte geben Sie Ihren Fahrernamen und Ihr Passwort ein." },
                { "nl", "Voer uw coureursnaam en wachtwoord in." },
                { "da", "Indtast venligst dit kørernavn og din adgangskode." },
                { "pt", "Introduza o seu nome de piloto e palavra-passe." },
                { "pl", "Wprowadź nazwę kierowcy i hasło." },
                { "sk", "Zadajte meno jazdca a heslo." }
            }
        },
        {
            "error_connection", new()
            {
                { "fr", "Erreur de connexion: {0}" },
                { "en", "Connection error: {0}" },
                { "es", "Error de conexión: {0}" },
                { "it", "Errore di connessione: {0}" },
                { "de", "Verbindungsfehler: {0}" },
                { "nl", "Verbindingsfout: {0}" },
                { "da", "Forbindelsesfejl: {0}" },
                { "pt", "Erro de conexão: {0}" },
                { "pl", "Błąd połączenia: {0}" },
                { "sk", "Chyba pripojenia: {0}" }
            }
        },
        {
            "error_launch", new()
            {
                { "fr", "Erreur au lancement: {0}" },
                { "en", "Launch error: {0}" },
                { "es", "Error al iniciar: {0}" },
                { "it", "Errore all'avvio: {0}" },
                { "de", "Startfehler: {0}" },
                { "nl", "Startfout: {0}" },
                { "da", "Startfejl: {0}" },
                { "pt", "Erro ao iniciar: {0}" },
                { "pl", "Błąd uruchomienia: {0}" },
                { "sk", "Chyba spustenia: {0}" }
            }
        },
        {
            "error_lmu_not_found", new()
            {
                { "fr", "Le Mans Ultimate non trouvé. Vérifiez l'installation." },
                { "en", "Le Mans Ultimate not found. Check installation." },
                { "es", "Le Mans Ultimate no encontrado. Verifique la instalación." },
                { "it", "Le Mans Ultimate non trovato. Verifica l'installazione." },
                { "de", "Le Mans Ultimate nicht gefunden. Installation überprüfen." },
                { "nl", "Le Mans Ultimate niet gevonden. Controleer de installatie." },
                { "da", "Le Mans Ultimate ikke fundet. Kontrollér installationen." },
                { "pt", "Le Mans Ultimate não encontrado. Verifique a instalação." },
                { "pl", "Le Mans Ultimate nie znaleziono. Sprawdź instalację." },
                { "sk", "Le Mans Ultimate nenájdené. Skontrolujte inštaláciu." }
            }
        },
        {
            "error_select_valid_folder", new()
            {
                { "fr", "Veuillez sélectionner un dossier valide." },
                { "en", "Please select a valid folder." },
                { "es", "Seleccione una carpeta válida." },
                { "it", "Seleziona una cartella valida." },
                { "de", "Bitte wählen Sie einen gültigen Ordner." },
                { "nl", "Selecteer een geldige map." },
                { "da", "Vælg venligst en gyldig mappe." },
                { "pt", "Selecione uma pasta válida." },
                { "pl", "Wybierz prawidłowy folder." },
                { "sk", "Vyberte platný priečinok." }
            }
        },
        {
            "mandatory_update_title", new()
            {
                { "fr", "DORROVIK Leaderboard - Mise à jour obligatoire" },
                { "en", "DORROVIK Leaderboard - Mandatory update" },
                { "es", "DORROVIK Leaderboard - Actualización obligatoria" },
                { "it", "DORROVIK Leaderboard - Aggiornamento obbligatorio" },
                { "de", "DORROVIK Leaderboard - Pflichtupdate" },
                { "nl", "DORROVIK Leaderboard - Verplichte update" },
                { "da", "DORROVIK Leaderboard - Obligatorisk opdatering" },
                { "pt", "DORROVIK Leaderboard - Atualização obrigatória" },
                { "pl", "DORROVIK Leaderboard - Obowiązkowa aktualizacja" },
                { "sk", "DORROVIK Leaderboard - Povinná aktualizácia" }
            }
        },
        {
            "mandatory_update_msg", new()
            {
                { "fr", "⚠\uFE0F VERSION OBSOLÈTE\n\nVotre version du connecteur ({0}) n'est plus supportée.\n\nVersion minimale requise : {1}\nDernière version disponible : {2}\n\nLe connecteur va maintenant se fermer.\nVeuillez télécharger la dernière version depuis DorleRio.com" },
                { "en", "⚠\uFE0F OBSOLETE VERSION\n\nYour connector version ({0}) is no longer supported.\n\nMinimum required version: {1}\nLatest available version: {2}\n\nThe connector will now close.\nPlease download the latest version from DorleRio.com" },
                { "es", "⚠\uFE0F VERSIÓN OBSOLETA\n\nSu versión del conector ({0}) ya no es compatible.\n\nVersión mínima requerida: {1}\nÚltima versión disponible: {2}\n\nEl conector se cerrará ahora.\nDescargue la última versión desde DorleRio.com" },
                { "it", "⚠\uFE0F VERSIONE OBSOLETA\n\nLa versione del connettore ({0}) non è più supportata.\n\nVersione minima richiesta: {1}\nUltima versione disponibile: {2}\n\nIl connettore si chiuderà.\nScarica l'ultima versione da DorleRio.com" },
                { "de", "⚠\uFE0F VERALTETE VERSION\n\nIhre Connector-Version ({0}) wird nicht mehr unterstützt.\n\nMindestversion erforderlich: {1}\nNeueste verfügbare Version: {2}\n\nDer Connector wird jetzt geschlossen.\nBitte laden Sie die neueste Version von DorleRio.com herunter" },
                { "nl", "⚠\uFE0F VEROUDERDE VERSIE\n\nUw connector versie ({0}) wordt niet meer ondersteund.\n\nMinimaal vereiste versie: {1}\nLaatste beschikbare versie: {2}\n\nDe connector wordt nu gesloten.\nDownload de nieuwste versie van DorleRio.com" },
                { "da", "⚠\uFE0F FORÆLDET VERSION\n\nDin connector version ({0}) understøttes ikke længere.\n\nMinimum påkrævet version: {1}\nSeneste tilgængelige version: {2}\n\nConnectoren lukker nu.\nDownload den seneste version fra DorleRio.com" },
                { "pt", "⚠\uFE0F VERSÃO OBSOLETA\n\nA sua versão do conector ({0}) já não é suportada.\n\nVersão mínima necessária: {1}\nÚltima versão disponível: {2}\n\nO conector vai fechar agora.\nTransfira a versão mais recente em DorleRio.com" },
                { "pl", "⚠\uFE0F PRZESTARZAŁA WERSJA\n\nTwoja wersja łącznika ({0}) nie jest już obsługiwana.\n\nMinimalna wymagana wersja: {1}\nNajnowsza dostępna wersja: {2}\n\nŁącznik zostanie zamknięty.\nPobierz najnowszą wersję z DorleRio.com" },
                { "sk", "⚠\uFE0F ZASTARANÁ VERZIA\n\nVaša verzia konektora ({0}) už nie je podporovaná.\n\nMinimálna požadovaná verzia: {1}\nNajnovšia dostupná verzia: {2}\n\nKonektor sa teraz zatvorí.\nStiahnite najnovšiu verziu z DorleRio.com" }
            }
        },
        {
            "plugin_config_title", new()
            {
                { "fr", "Configuration Plugin LMU" },
                { "en", "LMU Plugin Configuration" },
                { "es", "Configuración Plugin LMU" },
                { "it", "Configurazione Plugin LMU" },
                { "de", "LMU Plugin Konfiguration" },
                { "nl", "LMU Plugin Configuratie" },
                { "da", "LMU Plugin Konfiguration" },
                { "pt", "Configuração do Plugin LMU" },
                { "pl", "Konfiguracja Pluginu LMU" },
                { "sk", "Konfigurácia Pluginu LMU" }
            }
        },
        {
            "plugin_config_required", new()
            {
                { "fr", "Configuration requise" },
                { "en", "Configuration required" },
                { "es", "Configuración requerida" },
                { "it", "Configurazione necessaria" },
                { "de", "Konfiguration erforderlich" },
                { "nl", "Configuratie vereist" },
                { "da", "Konfiguration påkrævet" },
                { "pt", "Configuração necessária" },
                { "pl", "Wymagana konfiguracja" },
                { "sk", "Vyžadovaná konfigurácia" }
            }
        },
        {
            "plugin_lmu_path_label", new()
            {
                { "fr", "Chemin Le Mans Ultimate :" },
                { "en", "Le Mans Ultimate path:" },
                { "es", "Ruta Le Mans Ultimate:" },
                { "it", "Percorso Le Mans Ultimate:" },
                { "de", "Le Mans Ultimate Pfad:" },
                { "nl", "Le Mans Ultimate pad:" },
                { "da", "Le Mans Ultimate sti:" },
                { "pt", "Caminho Le Mans Ultimate:" },
                { "pl", "Ścieżka Le Mans Ultimate:" },
                { "sk", "Cesta Le Mans Ultimate:" }
            }
        },
        {
            "plugin_install_button", new()
            {
                { "fr", "Installer le plugin" },
                { "en", "Install plugin" },
                { "es", "Instalar plugin" },
                { "it", "Installa plugin" },
                { "de", "Plugin installieren" },
                { "nl", "Plugin installeren" },
                { "da", "Installér plugin" },
                { "pt", "Instalar plugin" },
                { "pl", "Zainstaluj plugin" },
                { "sk", "Inštalovať plugin" }
            }
        },
        {
            "plugin_success", new()
            {
                { "fr", "Plugin configuré avec succès !\n\nRedémarrez Le Mans Ultimate pour que les changements prennent effet." },
                { "en", "Plugin configured successfully!\n\nRestart Le Mans Ultimate for changes to take effect." },
                { "es", "¡Plugin configurado con éxito!\n\nReinicie Le Mans Ultimate para que los cambios surtan efecto." },
                { "it", "Plugin configurato con successo!\n\nRiavvia Le Mans Ultimate per applicare le modifiche." },
                { "de", "Plugin erfolgreich konfiguriert!\n\nStarten Sie Le Mans Ultimate neu, damit die Änderungen wirksam werden." },
                { "nl", "Plugin succesvol geconfigureerd!\n\nHerstart Le Mans Ultimate om de wijzigingen toe te passen." },
                { "da", "Plugin konfigureret med succes!\n\nGenstart Le Mans Ultimate for at ændringerne træder i kraft." },
                { "pt", "Plugin configurado com sucesso!\n\nReinicie o Le Mans Ultimate para as alterações entrarem em vigor." },
                { "pl", "Plugin skonfigurowany pomyślnie!\n\nUruchom ponownie Le Mans Ultimate, aby zmiany zaczęły obowiązywać." },
                { "sk", "Plugin úspešne nakonfigurovaný!\n\nReštartujte Le Mans Ultimate, aby sa zmeny prejavili." }
            }
        },
        {
            "plugin_success_title", new()
            {
                { "fr", "Configuration réussie" },
                { "en", "Configuration successful" },
                { "es", "Configuración exitosa" },
                { "it", "Configurazione riuscita" },
                { "de", "Konfiguration erfolgreich" },
                { "nl", "Configuratie geslaagd" },
                { "da", "Konfiguration gennemført" },
                { "pt", "Configuração bem-sucedida" },
                { "pl", "Konfiguracja pomyślna" },
                { "sk", "Konfigurácia úspešná" }
            }
        },
        {
            "plugin_error_install", new()
            {
                { "fr", "Erreur lors de l'installation :\n{0}\n\nEssayez d'exécuter le connecteur en tant qu'administrateur." },
                { "en", "Installation error:\n{0}\n\nTry running the connector as administrator." },
                { "es", "Error de instalación:\n{0}\n\nIntente ejecutar el conector como administrador." },
                { "it", "Errore durante l'installazione:\n{0}\n\nProva a eseguire il connettore come amministratore." },
                { "de", "Installationsfehler:\n{0}\n\nVersuchen Sie, den Connector als Administrator auszuführen." },
                { "nl", "Installatiefout:\n{0}\n\nProbeer de connector als administrator uit te voeren." },
                { "da", "Installationsfejl:\n{0}\n\nPrøv at køre connectoren som administrator." },
                { "pt", "Erro de instalação:\n{0}\n\nTente executar o conector como administrador." },
                { "pl", "Błąd instalacji:\n{0}\n\nSpróbuj uruchomić łącznik jako administrator." },
                { "sk", "Chyba inštalácie:\n{0}\n\nSkúste spustiť konektor ako správca." }
            }
        },
        {
            "plugin_error_install_title", new()
            {
                { "fr", "Erreur d'installation" },
                { "en", "Installation error" },
                { "es", "Error de instalación" },
                { "it", "Errore di installazione" },
                { "de", "Installationsfehler" },
                { "nl", "Installatiefout" },
                { "da", "Installationsfejl" },
                { "pt", "Erro de instalação" },
                { "pl", "Błąd instalacji" },
                { "sk", "Chyba inštalácie" }
            }
        },
        {
            "auto_start_searching", new()
            {
                { "fr", "Démarrage automatique..." },
                { "en", "Auto-starting..." },
                { "es", "Inicio automático..." },
                { "it", "Avvio automatico..." },
                { "de", "Automatischer Start..." },
                { "nl", "Automatisch starten..." },
                { "da", "Automatisk start..." },
                { "pt", "Início automático..." },
                { "pl", "Automatyczne uruchamianie..." },
                { "sk", "Automatický štart..." }
            }
        },
        {
            "searching_lmu", new()
            {
                { "fr", "Recherche de LMU..." },
                { "en", "Searching for LMU..." },
                { "es", "Buscando LMU..." },
                { "it", "Ricerca di LMU..." },
                { "de", "LMU wird gesucht..." },
                { "nl", "LMU zoeken..." },
                { "da", "Søger efter LMU..." },
                { "pt", "A procurar LMU..." },
                { "pl", "Szukanie LMU..." },
                { "sk", "Hľadanie LMU..." }
            }
        },
        {
            "waiting_generic", new()
            {
                { "fr", "En attente..." },
                { "en", "Waiting..." },
                { "es", "Esperando..." },
                { "it", "In attesa..." },
                { "de", "Warten..." },
                { "nl", "Wachten..." },
                { "da", "Venter..." },
                { "pt", "A aguardar..." },
                { "pl", "Oczekiwanie..." },
                { "sk", "Čakanie..." }
            }
        },
        {
            "lmu_not_found_install", new()
            {
                { "fr", "LMU non trouvé - installez LMU puis relancez" },
                { "en", "LMU not found - install LMU then restart" },
                { "es", "LMU no encontrado - instale LMU y reinicie" },
                { "it", "LMU non trovato - installa LMU poi riavvia" },
                { "de", "LMU nicht gefunden - installieren Sie LMU und starten Sie neu" },
                { "nl", "LMU niet gevonden - installeer LMU en herstart" },
                { "da", "LMU ikke fundet - installér LMU og genstart" },
                { "pt", "LMU não encontrado - instale o LMU e reinicie" },
                { "pl", "LMU nie znaleziono - zainstaluj LMU i uruchom ponownie" },
                { "sk", "LMU nenájdené - nainštalujte LMU a reštartujte" }
            }
        },
        {
            "plugin_not_configured", new()
            {
                { "fr", "Plugin non configuré - corrigez puis relancez" },
                { "en", "Plugin not configured - fix and restart" },
                { "es", "Plugin no configurado - corrija y reinicie" },
                { "it", "Plugin non configurato - correggi e riavvia" },
                { "de", "Plugin nicht konfiguriert - beheben und neu starten" },
                { "nl", "Plugin niet geconfigureerd - corrigeer en herstart" },
                { "da", "Plugin ikke konfigureret - ret og genstart" },
                { "pt", "Plugin não configurado - corrija e reinicie" },
                { "pl", "Plugin nieskonfigurowany - popraw i uruchom ponownie" },
                { "sk", "Plugin nie je nakonfigurovaný - opravte a reštartujte" }
            }
        },
        {
            "lap_recorded", new()
            {
                { "fr", "Tour enregistré! {0}" },
                { "en", "Lap recorded! {0}" },
                { "es", "¡Vuelta registrada! {0}" },
                { "it", "Giro registrato! {0}" },
                { "de", "Runde aufgezeichnet! {0}" },
                { "nl", "Ronde geregistreerd! {0}" },
                { "da", "Omgang registreret! {0}" },
                { "pt", "Volta registada! {0}" },
                { "pl", "Okrążenie zarejestrowane! {0}" },
                { "sk", "Kolo zaznamenané! {0}" }
            }
        },
        {
            "laps_recorded_count", new()
            {
                { "fr", "Tours enregistrés: {0}" },
                { "en", "Laps recorded: {0}" },
                { "es", "Vueltas registradas: {0}" },
                { "it", "Giri registrati: {0}" },
                { "de", "Aufgezeichnete Runden: {0}" },
                { "nl", "Geregistreerde rondes: {0}" },
                { "da", "Registrerede omgange: {0}" },
                { "pt", "Voltas registadas: {0}" },
                { "pl", "Zarejestrowane okrążenia: {0}" },
                { "sk", "Zaznamenané kolá: {0}" }
            }
        },
        {
            "waiting_track_access", new()
            {
                { "fr", "En attente d'accès au circuit..." },
                { "en", "Waiting for track access..." },
                { "es", "Esperando acceso al circuito..." },
                { "it", "In attesa di accesso al circuito..." },
                { "de", "Warten auf Streckenzugang..." },
                { "nl", "Wachten op toegang tot het circuit..." },
                { "da", "Venter på adgang til banen..." },
                { "pt", "A aguardar acesso ao circuito..." },
                { "pl", "Oczekiwanie na dostęp do toru..." },
                { "sk", "Čakanie na prístup na okruh..." }
            }
        },
        {
            "plugin_repaired", new()
            {
                { "fr", "Plugin réparé" },
                { "en", "Plugin repaired" },
                { "es", "Plugin reparado" },
                { "it", "Plugin riparato" },
                { "de", "Plugin repariert" },
                { "nl", "Plugin hersteld" },
                { "da", "Plugin repareret" },
                { "pt", "Plugin reparado" },
                { "pl", "Plugin naprawiony" },
                { "sk", "Plugin opravený" }
            }
        },
        {
            "plugin_repaired_restart", new()
            {
                { "fr", "Plugin réinstallé - Fermez LMU et relancez-le pour activer le plugin" },
                { "en", "Plugin reinstalled - Close LMU and restart it to activate the plugin" },
                { "es", "Plugin reinstalado - Cierre LMU y reinícielo para activar el plugin" },
                { "it", "Plugin reinstallato - Chiudi LMU e riavvialo per attivare il plugin" },
                { "de", "Plugin neu installiert - Schließen Sie LMU und starten Sie es neu, um das Plugin zu aktivieren" },
                { "nl", "Plugin opnieuw geïnstalleerd - Sluit LMU en herstart om de plugin te activeren" },
                { "da", "Plugin geninstalleret - Luk LMU og genstart for at aktivere pluginet" },
                { "pt", "Plugin reinstalado - Feche o LMU e reinicie-o para ativar o plugin" },
                { "pl", "Plugin ponownie zainstalowany - Zamknij LMU i uruchom ponownie, aby aktywować plugin" },
                { "sk", "Plugin preinštalovaný - Zatvorte LMU a reštartujte ho na aktiváciu pluginu" }
            }
        },
        {
            "plugin_not_active", new()
            {
                { "fr", "Plugin non actif" },
                { "en", "Plugin not active" },
                { "es", "Plugin no activo" },
                { "it", "Plugin non attivo" },
                { "de", "Plugin nicht aktiv" },
                { "nl", "Plugin niet actief" },
                { "da", "Plugin ikke aktiv" },
                { "pt", "Plugin não ativo" },
                { "pl", "Plugin nieaktywny" },
                { "sk", "Plugin neaktívny" }
            }
        },
        {
            "plugin_installed_restart_lmu", new()
            {
                { "fr", "Plugin installé mais LMU doit être relancé - Fermez LMU et relancez-le" },
                { "en", "Plugin installed but LMU needs restart - Close LMU and restart it" },
                { "es", "Plugin instalado pero LMU debe reiniciarse - Cierre LMU y reinícielo" },
                { "it", "Plugin installato ma LMU deve essere riavviato - Chiudi LMU e riavvialo" },
                { "de", "Plugin installiert, aber LMU muss neu gestartet werden - Schließen Sie LMU und starten Sie es neu" },
                { "nl", "Plugin geïnstalleerd maar LMU moet opnieuw worden gestart - Sluit LMU en herstart" },
                { "da", "Plugin installeret men LMU skal genstartes - Luk LMU og genstart" },
                { "pt", "Plugin instalado mas o LMU precisa ser reiniciado - Feche o LMU e reinicie-o" },
                { "pl", "Plugin zainstalowany, ale LMU wymaga ponownego uruchomienia - Zamknij LMU i uruchom ponownie" },
                { "sk", "Plugin nainštalovaný, ale LMU je potrebné reštartovať - Zatvorte LMU a reštartujte ho" }
            }
        },
        {
            "plugin_not_loaded", new()
            {
                { "fr", "Plugin non chargé" },
                { "en", "Plugin not loaded" },
                { "es", "Plugin no cargado" },
                { "it", "Plugin non caricato" },
                { "de", "Plugin nicht geladen" },
                { "nl", "Plugin niet geladen" },
                { "da", "Plugin ikke indlæst" },
                { "pt", "Plugin não carregado" },
                { "pl", "Plugin niezaładowany" },
                { "sk", "Plugin nenačítaný" }
            }
        },
        {
            "plugin_lmu_path_not_found", new()
            {
                { "fr", "LMU détecté mais chemin introuvable - Fermez LMU, relancez le connecteur" },
                { "en", "LMU detected but path not found - Close LMU, restart the connector" },
                { "es", "LMU detectado pero ruta no encontrada - Cierre LMU, reinicie el conector" },
                { "it", "LMU rilevato ma percorso non trovato - Chiudi LMU, riavvia il connettore" },
                { "de", "LMU erkannt, aber Pfad nicht gefunden - Schließen Sie LMU, starten Sie den Connector neu" },
                { "nl", "LMU gedetecteerd maar pad niet gevonden - Sluit LMU, herstart de connector" },
                { "da", "LMU registreret men sti ikke fundet - Luk LMU, genstart connectoren" },
                { "pt", "LMU detetado mas caminho não encontrado - Feche o LMU, reinicie o conector" },
                { "pl", "LMU wykryte, ale ścieżka nie znaleziona - Zamknij LMU, uruchom ponownie łącznik" },
                { "sk", "LMU zistené, ale cesta nenájdená - Zatvorte LMU, reštartujte konektor" }
            }
        },
        {
            "plugin_lmu_inactive", new()
            {
                { "fr", "LMU détecté mais plugin inactif - Fermez LMU, puis relancez" },
                { "en", "LMU detected but plugin inactive - Close LMU, then restart" },
                { "es", "LMU detectado pero plugin inactivo - Cierre LMU y reinicie" },
                { "it", "LMU rilevato ma plugin inattivo - Chiudi LMU, poi riavvia" },
                { "de", "LMU erkannt, aber Plugin inaktiv - Schließen Sie LMU, dann neu starten" },
                { "nl", "LMU gedetecteerd maar plugin inactief - Sluit LMU en herstart" },
                { "da", "LMU registreret men plugin inaktiv - Luk LMU og genstart" },
                { "pt", "LMU detetado mas plugin inativo - Feche o LMU e reinicie" },
                { "pl", "LMU wykryte, ale plugin nieaktywny - Zamknij LMU i uruchom ponownie" },
                { "sk", "LMU zistené, ale plugin neaktívny - Zatvorte LMU a reštartujte" }
            }
        },
        {
            "auto_connect", new()
            {
                { "fr", "Auto-connexion..." },
                { "en", "Auto-connecting..." },
                { "es", "Auto-conexión..." },
                { "it", "Connessione automatica..." },
                { "de", "Auto-Verbindung..." },
                { "nl", "Automatisch verbinden..." },
                { "da", "Auto-forbindelse..." },
                { "pt", "Auto-conexão..." },
                { "pl", "Automatyczne łączenie..." },
                { "sk", "Automatické pripojenie..." }
            }
        },
        {
            "lmu_detected_auto_start", new()
            {
                { "fr", "LMU détecté - Démarrage automatique" },
                { "en", "LMU detected - Auto-starting" },
                { "es", "LMU detectado - Inicio automático" },
                { "it", "LMU rilevato - Avvio automatico" },
                { "de", "LMU erkannt - Automatischer Start" },
                { "nl", "LMU gedetecteerd - Automatisch starten" },
                { "da", "LMU registreret - Automatisk start" },
                { "pt", "LMU detetado - Início automático" },
                { "pl", "LMU wykryte - Automatyczne uruchomienie" },
                { "sk", "LMU zistené - Automatický štart" }
            }
        },
        {
            "already_running", new()
            {
                { "fr", "Le connecteur DORROVIK est déjà en cours d'exécution.\n\nVérifiez la barre des tâches ou la zone de notification (icône DORROVIK)." },
                { "en", "GardaBex is already running.\n\nCheck the taskbar or notification area (DORROVIK icon)." },
                { "es", "El conector DORROVIK ya está en ejecución.\n\nCompruebe la barra de tareas o el área de notificación (icono DORROVIK)." },
                { "it", "Il connettore DORROVIK è già in esecuzione.\n\nControlla la barra delle applicazioni o l'area di notifica (icona DORROVIK)." },
                { "de", "Der GardaBex läuft bereits.\n\nÜberprüfen Sie die Taskleiste oder den Benachrichtigungsbereich (DORROVIK-Symbol)." },
                { "nl", "De GardaBex draait al.\n\nControleer de taakbalk of het systeemvak (DORROVIK-pictogram)." },
                { "da", "DORROVIK connectoren kører allerede.\n\nKontrollér proceslinjen eller meddelelsesområdet (DORROVIK-ikon)." },
                { "pt", "O conector DORROVIK já está em execução.\n\nVerifique a barra de tarefas ou a área de notificação (ícone DORROVIK)." },
                { "pl", "Łącznik DORROVIK jest już uruchomiony.\n\nSprawdź pasek zadań lub obszar powiadomień (ikona DORROVIK)." },
                { "sk", "Konektor DORROVIK už beží.\n\nSkontrolujte panel úloh alebo oblasť oznámení (ikona DORROVIK)." }
            }
        },
        {
            "leaderboard_label", new()
            {
                { "fr", "CLASSEMENT" },
                { "en", "LEADERBOARD" },
                { "es", "CLASIFICACIÓN" },
                { "it", "CLASSIFICA" },
                { "de", "RANGLISTE" },
                { "nl", "RANGLIJST" },
                { "da", "RANGLISTE" },
                { "pt", "CLASSIFICAÇÃO" },
                { "pl", "RANKING" },
                { "sk", "REBRÍČEK" }
            }
        },
        {
            "ref_mode", new()
            {
                { "fr", "Réf: {0}" },
                { "en", "Ref: {0}" },
                { "es", "Ref: {0}" },
                { "it", "Rif: {0}" },
                { "de", "Ref: {0}" },
                { "nl", "Ref: {0}" },
                { "da", "Ref: {0}" },
                { "pt", "Ref: {0}" },
                { "pl", "Ref: {0}" },
                { "sk", "Ref: {0}" }
            }
        },
        {
            "diag_limiting_sector", new()
            {
                { "fr", "Constat: {0} est le facteur limitant → zone de travail prioritaire" },
                { "en", "Analysis: {0} is the limiting factor → priority work area" },
                { "es", "Análisis: {0} es el factor limitante → zona de trabajo prioritaria" },
                { "it", "Analisi: {0} è il fattore limitante → area di lavoro prioritaria" },
                { "de", "Analyse: {0} ist der begrenzende Faktor → vorrangiger Arbeitsbereich" },
                { "nl", "Analyse: {0} is de beperkende factor → prioriteitsgebied" },
                { "da", "Analyse: {0} er den begrænsende faktor → prioritetsområde" },
                { "pt", "Análise: {0} é o fator limitante → zona de trabalho prioritária" },
                { "pl", "Analiza: {0} jest czynnikiem ograniczającym → priorytetowy obszar pracy" },
                { "sk", "Analýza: {0} je obmedzujúci faktor → prioritná pracovná oblasť" }
            }
        },
        {
            "diag_lap_analyzed", new()
            {
                { "fr", "Constat: Tour analysé avec succès" },
                { "en", "Analysis: Lap analyzed successfully" },
                { "es", "Análisis: Vuelta analizada con éxito" },
                { "it", "Analisi: Giro analizzato con successo" },
                { "de", "Analyse: Runde erfolgreich analysiert" },
                { "nl", "Analyse: Ronde succesvol geanalyseerd" },
                { "da", "Analyse: Omgang analyseret med succes" },
                { "pt", "Análise: Volta analisada com sucesso" },
                { "pl", "Analiza: Okrążenie przeanalizowane pomyślnie" },
                { "sk", "Analýza: Kolo úspešne analyzované" }
            }
        },
        {
            "sign_in_subtitle", new()
            {
                { "fr", "Connectez-vous avec vos identifiants pilote" },
                { "en", "Sign in with your pilot credentials" },
                { "es", "Inicia sesión con tus credenciales de piloto" },
                { "it", "Accedi con le tue credenziali pilota" },
                { "de", "Melden Sie sich mit Ihren Fahrerdaten an" },
                { "nl", "Log in met je rijderscredentials" },
                { "pt", "Inicie sessão com as suas credenciais de piloto" },
                { "pl", "Zaloguj się przy użyciu danych kierowcy" },
                { "sk", "Prihláste sa pomocou prihlasovacích údajov jazdca" },
                { "da", "Log ind med dine kørerlegitimationsoplysninger" }
            }
        },
        {
            "language_section", new()
            {
                { "fr", "LANGUE / LANGUAGE" },
                { "en", "LANGUAGE" },
                { "es", "IDIOMA" },
                { "it", "LINGUA" },
                { "de", "SPRACHE" },
                { "nl", "TAAL" },
                { "pt", "IDIOMA" },
                { "pl", "JĘZYK" },
                { "sk", "JAZYK" },
                { "da", "SPROG" }
            }
        },
        {
            "version_check", new()
            {
                { "fr", "Vérification de version…" },
                { "en", "Version check…" },
                { "es", "Comprobando versión…" },
                { "it", "Controllo versione…" },
                { "de", "Versionsprüfung…" },
                { "nl", "Versiecontrole…" },
                { "pt", "A verificar versão…" },
                { "pl", "Sprawdzanie wersji…" },
                { "sk", "Kontrola verzie…" },
                { "da", "Versionskontrol…" }
            }
        },
        {
            "version_unsupported", new()
            {
                { "fr", "Cette version n'est plus supportée. Téléchargez la nouvelle version pour continuer." },
                { "en", "This version is no longer supported. Download the new version to continue." }
            }
        },
        {
            "language_active", new()
            {
                { "fr", "Langue active : {0} — redémarrez le connecteur pour appliquer." },
                { "en", "Active language: {0} — restart the connector to apply." }
            }
        },
        {
            "connected_as", new()
            {
                { "fr", "Connecté en tant que" },
                { "en", "Connected as" },
                { "es", "Conectado como" },
                { "it", "Connesso come" },
                { "de", "Angemeldet als" },
                { "nl", "Verbonden als" },
                { "pt", "Conectado como" },
                { "pl", "Zalogowany jako" },
                { "sk", "Pripojený ako" },
                { "da", "Tilsluttet som" }
            }
        },
        {
            "section_circuit", new()
            {
                { "fr", "CIRCUIT" },
                { "en", "TRACK" },
                { "es", "CIRCUITO" },
                { "it", "CIRCUITO" },
                { "de", "STRECKE" },
                { "nl", "CIRCUIT" },
                { "pt", "PISTA" },
                { "pl", "TOR" },
                { "sk", "OKRUH" },
                { "da", "BANE" }
            }
        },
        {
            "section_car", new()
            {
                { "fr", "VOITURE" },
                { "en", "CAR" },
                { "es", "COCHE" },
                { "it", "AUTO" },
                { "de", "AUTO" },
                { "nl", "AUTO" },
                { "pt", "CARRO" },
                { "pl", "SAMOCHÓD" },
                { "sk", "AUTO" },
                { "da", "BIL" }
            }
        },
        {
            "section_last_lap", new()
            {
                { "fr", "DERNIER TOUR" },
                { "en", "LAST LAP" },
                { "es", "ÚLTIMA VUELTA" },
                { "it", "ULTIMO GIRO" },
                { "de", "LETZTE RUNDE" },
                { "nl", "LAATSTE RONDE" },
                { "pt", "ÚLTIMA VOLTA" },
                { "pl", "OSTATNIE OKRĄŻENIE" },
                { "sk", "POSLEDNÉ KOLO" },
                { "da", "SIDSTE OMGANG" }
            }
        },
        {
            "section_position_overlays", new()
            {
                { "fr", "POSITIONNER LES OVERLAYS" },
                { "en", "POSITION OVERLAYS" },
                { "es", "POSICIONAR OVERLAYS" },
                { "it", "POSIZIONA OVERLAY" },
                { "de", "OVERLAYS POSITIONIEREN" },
                { "nl", "OVERLAYS POSITIONEREN" },
                { "pt", "POSICIONAR OVERLAYS" },
                { "pl", "POZYCJONUJ NAKŁADKI" },
                { "sk", "POLOHA OVERLAYOV" },
                { "da", "POSITIONÉR OVERLAYS" }
            }
        },
        {
            "section_streamer_overlays", new()
            {
                { "fr", "OVERLAYS STREAMER" },
                { "en", "STREAMER OVERLAYS" },
                { "es", "OVERLAYS STREAMER" },
                { "it", "OVERLAY STREAMER" },
                { "de", "STREAMER-OVERLAYS" },
                { "nl", "STREAMER OVERLAYS" },
                { "pt", "OVERLAYS STREAMER" },
                { "pl", "NAKŁADKI STREAMER" },
                { "sk", "STREAMER OVERLAYY" },
                { "da", "STREAMER OVERLAYS" }
            }
        },
        {
            "streamer_collapsed_hint", new()
            {
                { "fr", "Overlays streamer masqués pendant l'Open — cliquer pour les afficher" },
                { "en", "Streamer overlays hidden during the Open — click to show them" },
                { "es", "Overlays streamer ocultos durante el Open — clic para mostrar" },
                { "it", "Overlay streamer nascosti durante l'Open — clicca per mostrarli" },
                { "de", "Streamer-Overlays während des Opens ausgeblendet — klicken zum Anzeigen" }
            }
        },
        {
            "streamer_expanded_hint", new()
            {
                { "fr", "Cliquer pour masquer les overlays streamer" },
                { "en", "Click to hide the streamer overlays" },
                { "es", "Clic para ocultar los overlays streamer" },
                { "it", "Clicca per nascondere gli overlay streamer" },
                { "de", "Klicken, um die Streamer-Overlays auszublenden" }
            }
        },
        {
            "section_live_overlays", new()
            {
                { "fr", "OVERLAYS OPENS" },
                { "en", "OPENS OVERLAYS" },
                { "es", "OVERLAYS EN VIVO" },
                { "it", "OVERLAY LIVE" },
                { "de", "LIVE-OVERLAYS" },
                { "nl", "LIVE OVERLAYS" },
                { "pt", "OVERLAYS AO VIVO" },
                { "pl", "NAKŁADKI NA ŻYWO" },
                { "sk", "ŽIVÉ OVERLAYY" },
                { "da", "LIVE OVERLAYS" }
            }
        },
        {
            "btn_pilot", new()
            {
                { "fr", "Pilote" },
                { "en", "Pilot" },
                { "es", "Piloto" },
                { "it", "Pilota" },
                { "de", "Fahrer" },
                { "nl", "Coureur" },
                { "pt", "Piloto" },
                { "pl", "Kierowca" },
                { "sk", "Jazdec" },
                { "da", "Kører" }
            }
        },
        {
            "btn_best_times", new()
            {
                { "fr", "Meilleurs temps" },
                { "en", "Best times" },
                { "es", "Mejores tiempos" },
                { "it", "Migliori tempi" },
                { "de", "Bestzeiten" },
                { "nl", "Beste tijden" },
                { "pt", "Melhores tempos" },
                { "pl", "Najlepsze czasy" },
                { "sk", "Najlepšie časy" },
                { "da", "Bedste tider" }
            }
        },
        {
            "btn_career", new()
            {
                { "fr", "Carrière" },
                { "en", "Career" },
                { "es", "Carrera" },
                { "it", "Carriera" },
                { "de", "Karriere" },
                { "nl", "Carrière" },
                { "pt", "Carreira" },
                { "pl", "Kariera" },
                { "sk", "Kariéra" },
                { "da", "Karriere" }
            }
        },
        {
            "btn_delta_cover", new()
            {
                { "fr", "Delta cover" },
                { "en", "Delta cover" }
            }
        },
        {
            "btn_connection", new()
            {
                { "fr", "Connexion" },
                { "en", "Connection" },
                { "es", "Conexión" },
                { "it", "Connessione" },
                { "de", "Verbindung" },
                { "nl", "Verbinding" },
                { "pt", "Conexão" },
                { "pl", "Połączenie" },
                { "sk", "Pripojenie" },
                { "da", "Forbindelse" }
            }
        },
        {
            "btn_race_control", new()
            {
                { "fr", "Direction de course" },
                { "en", "Race control" },
                { "es", "Dirección de carrera" },
                { "it", "Direzione gara" },
                { "de", "Rennleitung" },
                { "nl", "Wedstrijdleiding" },
                { "pt", "Direção de corrida" },
                { "pl", "Kierownictwo wyścigu" },
                { "sk", "Riadenie pretekov" },
                { "da", "Løbskontrol" }
            }
        },
        {
            "btn_race_radio", new()
            {
                { "fr", "Radio course" },
                { "en", "Race radio" },
                { "es", "Radio carrera" },
                { "it", "Radio gara" },
                { "de", "Rennfunk" },
                { "nl", "Race radio" },
                { "pt", "Rádio corrida" },
                { "pl", "Radio wyścigu" },
                { "sk", "Pretekové rádio" },
                { "da", "Løbsradio" }
            }
        },
        {
            "chk_position_overlays", new()
            {
                { "fr", "Positionner les overlays" },
                { "en", "Position the overlays" },
                { "es", "Posicionar los overlays" },
                { "it", "Posiziona gli overlay" },
                { "de", "Overlays positionieren" },
                { "nl", "Overlays positioneren" },
                { "pt", "Posicionar os overlays" },
                { "pl", "Pozycjonuj nakładki" },
                { "sk", "Polohovať overlayy" },
                { "da", "Placér overlays" }
            }
        },
        {
            "btn_test_overlays", new()
            {
                { "fr", "Tester les overlays" },
                { "en", "Test overlays" },
                { "es", "Probar overlays" },
                { "it", "Prova overlay" },
                { "de", "Overlays testen" },
                { "nl", "Overlays testen" },
                { "pt", "Testar overlays" },
                { "pl", "Testuj nakładki" },
                { "sk", "Otestovať overlayy" },
                { "da", "Test overlays" }
            }
        },
        {
            "btn_test_overlays_active", new()
            {
                { "fr", "Fermer le test ▣" },
                { "en", "Close test ▣" },
                { "es", "Cerrar test ▣" },
                { "it", "Chiudi test ▣" },
                { "de", "Test schließen ▣" },
                { "nl", "Test sluiten ▣" },
                { "pt", "Fechar teste ▣" },
                { "pl", "Zamknij test ▣" },
                { "sk", "Zavrieť test ▣" },
                { "da", "Luk test ▣" }
            }
        },
        {
            "btn_wheel_bind", new()
            {
                { "fr", "🎤 Bouton volant TALK" },
                { "en", "🎤 Wheel TALK button" },
                { "es", "🎤 Configurar botón volante TALK (Push-To-Talk Radio)" },
                { "it", "🎤 Configura pulsante volante TALK (Push-To-Talk Radio)" },
                { "de", "🎤 Lenkrad-Taste TALK konfigurieren (Push-To-Talk)" },
                { "nl", "🎤 Stuurtoets TALK configureren (Push-To-Talk)" },
                { "pt", "🎤 Configurar botão volante TALK (Push-To-Talk)" },
                { "pl", "🎤 Konfiguruj przycisk kierownicy TALK (Push-To-Talk)" },
                { "sk", "🎤 Konfigurovať tlačidlo volantu TALK (Push-To-Talk)" },
                { "da", "🎤 Konfigurer ratknap TALK (Push-To-Talk)" }
            }
        },
        {
            "lbl_volume_race_control", new()
            {
                { "fr", "Direction · volume" },
                { "en", "Race control · volume" }
            }
        },
        {
            "lbl_volume_race_radio", new()
            {
                { "fr", "Radio · volume" },
                { "en", "Race radio · volume" }
            }
        },
        {
            "lbl_volume_beep", new()
            {
                { "fr", "Volume bips :" },
                { "en", "Beep volume:" },
                { "es", "Volumen pitidos:" },
                { "it", "Volume bip:" },
                { "de", "Pieptonlautstärke:" },
                { "nl", "Pieptonen volume:" },
                { "pt", "Volume bipes:" },
                { "pl", "Głośność sygnałów:" },
                { "sk", "Hlasitosť pípaní:" },
                { "da", "Bip-lydstyrke:" }
            }
        },
        {
            "btn_test_beep", new()
            {
                { "fr", "🔊 Tester" },
                { "en", "🔊 Test" },
                { "es", "🔊 Probar" },
                { "it", "🔊 Prova" },
                { "de", "🔊 Testen" },
                { "nl", "🔊 Testen" },
                { "pt", "🔊 Testar" },
                { "pl", "🔊 Test" },
                { "sk", "🔊 Test" },
                { "da", "🔊 Test" }
            }
        },
        {
            "chk_auto_start_windows_lmu", new()
            {
                { "fr", "Démarrer avec Windows et LMU" },
                { "en", "Start with Windows and LMU" },
                { "es", "Iniciar con Windows y LMU" },
                { "it", "Avvia con Windows e LMU" },
                { "de", "Mit Windows und LMU starten" },
                { "nl", "Start met Windows en LMU" },
                { "pt", "Iniciar com Windows e LMU" },
                { "pl", "Uruchom z Windows i LMU" },
                { "sk", "Spustiť s Windows a LMU" },
                { "da", "Start med Windows og LMU" }
            }
        },
        {
            "btn_launch_lmu", new()
            {
                { "fr", "Lancer LMU" },
                { "en", "Launch LMU" },
                { "es", "Iniciar LMU" },
                { "it", "Avvia LMU" },
                { "de", "LMU starten" },
                { "nl", "Start LMU" },
                { "pt", "Iniciar LMU" },
                { "pl", "Uruchom LMU" },
                { "sk", "Spustiť LMU" },
                { "da", "Start LMU" }
            }
        },
        {
            "btn_simulate_lap", new()
            {
                { "fr", "Simuler un tour" },
                { "en", "Simulate lap" },
                { "es", "Simular vuelta" },
                { "it", "Simula giro" },
                { "de", "Runde simulieren" },
                { "nl", "Ronde simuleren" },
                { "pt", "Simular volta" },
                { "pl", "Symuluj okrążenie" },
                { "sk", "Simulovať kolo" },
                { "da", "Simulér omgang" }
            }
        },
        {
            "btn_open_logs", new()
            {
                { "fr", "Ouvrir les logs" },
                { "en", "Open logs" },
                { "es", "Abrir registros" },
                { "it", "Apri log" },
                { "de", "Logs öffnen" },
                { "nl", "Logs openen" },
                { "pt", "Abrir registos" },
                { "pl", "Otwórz logi" },
                { "sk", "Otvoriť logy" },
                { "da", "Åbn logs" }
            }
        },
        {
            "btn_diagnostic", new()
            {
                { "fr", "Diagnostic" },
                { "en", "Diagnostic" }
            }
        },
        {
            "btn_log_out", new()
            {
                { "fr", "Déconnexion" },
                { "en", "Log out" },
                { "es", "Cerrar sesión" },
                { "it", "Disconnetti" },
                { "de", "Abmelden" },
                { "nl", "Uitloggen" },
                { "pt", "Sair" },
                { "pl", "Wyloguj" },
                { "sk", "Odhlásiť sa" },
                { "da", "Log ud" }
            }
        },
        {
            "status_waiting_lmu", new()
            {
                { "fr", "● En attente de Le Mans Ultimate…" },
                { "en", "● Waiting for Le Mans Ultimate…" }
            }
        },
        {
            "status_lmu_detected", new()
            {
                { "fr", "● Le Mans Ultimate détecté · en attente du joueur sur la piste" },
                { "en", "● Le Mans Ultimate detected · waiting for player on track" }
            }
        },
        {
            "status_lmu_running_no_data", new()
            {
                { "fr", "● LMU détecté · en attente des données — lancez une séance et allez en piste (redémarrez LMU si besoin)" },
                { "en", "● LMU detected · waiting for data — start a session and go on track (restart LMU if needed)" },
                { "es", "● LMU detectado · esperando datos — inicie una sesión y salga a pista (reinicie LMU si es necesario)" },
                { "it", "● LMU rilevato · in attesa di dati — avvia una sessione ed entra in pista (riavvia LMU se necessario)" },
                { "de", "● LMU erkannt · warte auf Daten — starte eine Session und fahre auf die Strecke (LMU ggf. neu starten)" },
                { "nl", "● LMU gedetecteerd · wacht op data — start een sessie en ga de baan op (herstart LMU indien nodig)" },
                { "pt", "● LMU detectado · a aguardar dados — inicie uma sessão e vá para a pista (reinicie o LMU se necessário)" },
                { "pl", "● Wykryto LMU · oczekiwanie na dane — rozpocznij sesję i wyjedź na tor (w razie potrzeby uruchom ponownie LMU)" },
                { "da", "● LMU registreret · venter på data — start en session og kør på banen (genstart LMU om nødvendigt)" },
                { "sk", "● LMU zistené · čaká sa na dáta — spustite reláciu a choďte na trať (v prípade potreby reštartujte LMU)" }
            }
        },
        {
            "deepdiag_title", new()
            {
                { "fr", "DIAGNOSTIC DORROVIK" },
                { "en", "DORROVIK DIAGNOSTIC" }
            }
        },
        {
            "deepdiag_subtitle", new()
            {
                { "fr", "Vérification approfondie LMU ↔ connecteur" },
                { "en", "In-depth LMU ↔ connector check" }
            }
        },
        {
            "deepdiag_btn_recheck", new()
            {
                { "fr", "Re-vérifier" },
                { "en", "Re-check" }
            }
        },
        {
            "deepdiag_btn_send", new()
            {
                { "fr", "Envoyer le rapport" },
                { "en", "Send report" }
            }
        },
        {
            "deepdiag_btn_close", new()
            {
                { "fr", "Fermer" },
                { "en", "Close" }
            }
        },
        {
            "deepdiag_btn_repair", new()
            {
                { "fr", "Réparer" },
                { "en", "Repair" }
            }
        },
        {
            "deepdiag_btn_unblock", new()
            {
                { "fr", "Débloquer la DLL" },
                { "en", "Unblock the DLL" }
            }
        },
        {
            "deepdiag_btn_fixjson", new()
            {
                { "fr", "Corriger le JSON" },
                { "en", "Fix the JSON" }
            }
        },
        {
            "deepdiag_btn_install", new()
            {
                { "fr", "Installer le plugin" },
                { "en", "Install the plugin" }
            }
        },
        {
            "deepdiag_verdict_install", new()
            {
                { "fr", "⚠ Le plugin n'est pas (correctement) installé — DLL absente ou configuration invalide. Cliquez « Installer le plugin », puis redémarrez LMU." },
                { "en", "⚠ The plugin is not (correctly) installed — DLL missing or invalid configuration. Click “Install the plugin”, then restart LMU." },
                { "es", "⚠ El plugin no está (correctamente) instalado. Pulse «Instalar el plugin» y reinicie LMU." },
                { "it", "⚠ Il plugin non è installato (correttamente). Clicca «Installa il plugin» e riavvia LMU." },
                { "de", "⚠ Das Plugin ist nicht (korrekt) installiert. „Plugin installieren“ klicken, dann LMU neu starten." }
            }
        },
        {
            "deepdiag_row_path", new()
            {
                { "fr", "Chemin LMU" },
                { "en", "LMU path" }
            }
        },
        {
            "deepdiag_row_path_missing", new()
            {
                { "fr", "Introuvable — Steam/LMU non détectés" },
                { "en", "Not found — Steam/LMU not detected" }
            }
        },
        {
            "deepdiag_row_dll_missing", new()
            {
                { "fr", "Manquante dans LMU\\Plugins\\" },
                { "en", "Missing from LMU\\Plugins\\" }
            }
        },
        {
            "deepdiag_row_dll_blocked", new()
            {
                { "fr", "BLOQUÉE par Windows" },
                { "en", "BLOCKED by Windows" }
            }
        },
        {
            "deepdiag_row_json_ok", new()
            {
                { "fr", "Configuration correcte" },
                { "en", "Configuration valid" }
            }
        },
        {
            "deepdiag_row_json_bad", new()
            {
                { "fr", "Configuration incorrecte" },
                { "en", "Configuration invalid" }
            }
        },
        {
            "deepdiag_row_running", new()
            {
                { "fr", "LMU en cours d'exécution" },
                { "en", "LMU running" }
            }
        },
        {
            "deepdiag_row_running_no", new()
            {
                { "fr", "Le jeu n'est pas lancé" },
                { "en", "Game is not running" }
            }
        },
        {
            "deepdiag_row_running_unknown", new()
            {
                { "fr", "Lancé (chemin de l'exe inaccessible)" },
                { "en", "Running (exe path inaccessible)" }
            }
        },
        {
            "deepdiag_row_samedir", new()
            {
                { "fr", "Jeu lancé = dossier configuré" },
                { "en", "Running game = configured folder" }
            }
        },
        {
            "deepdiag_row_samedir_ok", new()
            {
                { "fr", "Le jeu tourne bien depuis le dossier où le plugin est installé" },
                { "en", "The game runs from the folder where the plugin is installed" }
            }
        },
        {
            "deepdiag_row_samedir_bad", new()
            {
                { "fr", "Jeu lancé : {0} — plugin installé : {1}" },
                { "en", "Running game: {0} — plugin installed in: {1}" }
            }
        },
        {
            "deepdiag_row_mods", new()
            {
                { "fr", "Plugin chargé par le jeu" },
                { "en", "Plugin loaded by the game" }
            }
        },
        {
            "deepdiag_row_mods_none", new()
            {
                { "fr", "Aucun plugin chargé ({0} modules inspectés)" },
                { "en", "No plugin loaded ({0} modules inspected)" }
            }
        },
        {
            "deepdiag_row_mods_unknown", new()
            {
                { "fr", "Non vérifiable" },
                { "en", "Not verifiable" }
            }
        },
        {
            "deepdiag_row_mods_via_mmf", new()
            {
                { "fr", "Chargé (prouvé par la mémoire partagée active)" },
                { "en", "Loaded (proven by the active shared memory)" }
            }
        },
        {
            "deepdiag_row_mmf", new()
            {
                { "fr", "Mémoire partagée (données du jeu)" },
                { "en", "Shared memory (game data)" }
            }
        },
        {
            "deepdiag_row_mmf_ok", new()
            {
                { "fr", "Active — les données arrivent" },
                { "en", "Active — data flowing" }
            }
        },
        {
            "deepdiag_row_mmf_no", new()
            {
                { "fr", "Absente — aucune donnée du jeu" },
                { "en", "Absent — no game data" }
            }
        },
        {
            "deepdiag_verdict_allgood", new()
            {
                { "fr", "✅ Tout fonctionne — la mémoire partagée est active, vos chronos remontent." },
                { "en", "✅ Everything works — shared memory is active, your lap times are being submitted." },
                { "es", "✅ Todo funciona — la memoria compartida está activa, sus tiempos se envían." },
                { "it", "✅ Tutto funziona — la memoria condivisa è attiva, i tuoi tempi vengono inviati." },
                { "de", "✅ Alles funktioniert — Shared Memory aktiv, Ihre Rundenzeiten werden übertragen." }
            }
        },
        {
            "deepdiag_verdict_launch", new()
            {
                { "fr", "Lancez Le Mans Ultimate, puis cliquez « Re-vérifier »." },
                { "en", "Launch Le Mans Ultimate, then click “Re-check”." },
                { "es", "Inicie Le Mans Ultimate y pulse «Re-verificar»." },
                { "it", "Avvia Le Mans Ultimate, poi clicca «Ricontrolla»." },
                { "de", "Starten Sie Le Mans Ultimate und klicken Sie dann auf „Erneut prüfen“." }
            }
        },
        {
            "deepdiag_verdict_ontrack", new()
            {
                { "fr", "LMU est détecté et le plugin est en place. Lancez une séance et allez EN PISTE — si rien ne change après ~10 s, redémarrez LMU une fois." },
                { "en", "LMU is detected and the plugin is in place. Start a session and go ON TRACK — if nothing changes after ~10 s, restart LMU once." },
                { "es", "LMU detectado y plugin instalado. Inicie una sesión y salga a PISTA — si nada cambia tras ~10 s, reinicie LMU una vez." },
                { "it", "LMU rilevato e plugin installato. Avvia una sessione e vai IN PISTA — se non cambia nulla dopo ~10 s, riavvia LMU una volta." },
                { "de", "LMU erkannt, Plugin installiert. Starten Sie eine Session und fahren Sie AUF DIE STRECKE — ändert sich nach ~10 s nichts, LMU einmal neu starten." }
            }
        },
        {
            "deepdiag_verdict_double", new()
            {
                { "fr", "⚠ Deux installations de LMU détectées : le jeu que vous lancez ({0}) n'est PAS celui où le plugin est installé ({1}). Cliquez « Réparer » pour corriger, puis redémarrez LMU." },
                { "en", "⚠ Two LMU installations detected: the game you launch ({0}) is NOT the one where the plugin is installed ({1}). Click “Repair”, then restart LMU." },
                { "es", "⚠ Dos instalaciones de LMU: el juego que inicia ({0}) NO es donde está instalado el plugin ({1}). Pulse «Reparar» y reinicie LMU." },
                { "it", "⚠ Due installazioni di LMU: il gioco avviato ({0}) NON è quello dove è installato il plugin ({1}). Clicca «Ripara» e riavvia LMU." },
                { "de", "⚠ Zwei LMU-Installationen erkannt: das gestartete Spiel ({0}) ist NICHT das mit dem Plugin ({1}). „Reparieren“ klicken, dann LMU neu starten." }
            }
        },
        {
            "deepdiag_verdict_blocked", new()
            {
                { "fr", "⚠ Windows bloque la DLL du plugin (fichier marqué « bloqué » après téléchargement). Cliquez « Débloquer la DLL », puis redémarrez LMU." },
                { "en", "⚠ Windows is blocking the plugin DLL (file flagged “blocked” after download). Click “Unblock the DLL”, then restart LMU." },
                { "es", "⚠ Windows bloquea la DLL del plugin. Pulse «Desbloquear la DLL» y reinicie LMU." },
                { "it", "⚠ Windows blocca la DLL del plugin. Clicca «Sblocca la DLL» e riavvia LMU." },
                { "de", "⚠ Windows blockiert die Plugin-DLL. „DLL entsperren“ klicken, dann LMU neu starten." }
            }
        },
        {
            "deepdiag_verdict_json", new()
            {
                { "fr", "⚠ Le fichier de configuration des plugins est dans un encodage que le jeu ne sait pas lire ({0}) — LMU désactive alors TOUS les plugins. Cliquez « Corriger le JSON », puis redémarrez LMU." },
                { "en", "⚠ The plugin configuration file uses an encoding the game cannot read ({0}) — LMU then disables ALL plugins. Click “Fix the JSON”, then restart LMU." },
                { "es", "⚠ El archivo de configuración usa una codificación ilegible para el juego ({0}). Pulse «Corregir el JSON» y reinicie LMU." },
                { "it", "⚠ Il file di configurazione usa una codifica illeggibile per il gioco ({0}). Clicca «Correggi il JSON» e riavvia LMU." },
                { "de", "⚠ Die Plugin-Konfigurationsdatei hat eine für das Spiel unlesbare Kodierung ({0}). „JSON korrigieren“ klicken, dann LMU neu starten." }
            }
        },
        {
            "deepdiag_verdict_noplugins", new()
            {
                { "fr", "⚠ LMU ne charge AUCUN plugin ({0} modules inspectés) alors que tout est correctement installé. Redémarrez LMU ; si le problème persiste, cliquez « Envoyer le rapport » — le support vous guidera." },
                { "en", "⚠ LMU is loading NO plugins ({0} modules inspected) although everything is correctly installed. Restart LMU; if it persists, click “Send report” — support will guide you." },
                { "es", "⚠ LMU no carga NINGÚN plugin ({0} módulos). Reinicie LMU; si persiste, pulse «Enviar informe»." },
                { "it", "⚠ LMU non carica NESSUN plugin ({0} moduli). Riavvia LMU; se persiste, clicca «Invia rapporto»." },
                { "de", "⚠ LMU lädt KEINE Plugins ({0} Module geprüft). LMU neu starten; falls es bleibt, „Bericht senden“ klicken." }
            }
        },
        {
            "deepdiag_repair_done_title", new()
            {
                { "fr", "Réparation effectuée" },
                { "en", "Repair done" }
            }
        },
        {
            "deepdiag_repair_done_body", new()
            {
                { "fr", "Redémarrez Le Mans Ultimate pour appliquer le changement, puis cliquez « Re-vérifier »." },
                { "en", "Restart Le Mans Ultimate to apply the change, then click “Re-check”." }
            }
        },
        {
            "deepdiag_repair_fail_title", new()
            {
                { "fr", "Échec de la réparation" },
                { "en", "Repair failed" }
            }
        },
        {
            "deepdiag_repair_fail_admin", new()
            {
                { "fr", "Permission refusée — relancez le connecteur en mode administrateur." },
                { "en", "Permission denied — restart the connector as administrator." }
            }
        },
        {
            "relay_error_status", new()
            {
                { "fr", "RELAIS POSITIONS EN ERREUR" },
                { "en", "POSITION RELAY FAILING" },
                { "es", "RELÉ DE POSICIONES EN ERROR" },
                { "it", "RELAY POSIZIONI IN ERRORE" },
                { "de", "POSITIONS-RELAY FEHLERHAFT" }
            }
        },
        {
            "btn_event_live_click", new()
            {
                { "fr", "🟢 COURSE LIVE — CLIQUEZ EVENT" },
                { "en", "🟢 RACE LIVE — CLICK EVENT" },
                { "es", "🟢 CARRERA EN VIVO — PULSE EVENT" },
                { "it", "🟢 GARA LIVE — CLICCA EVENT" },
                { "de", "🟢 RENNEN LIVE — EVENT KLICKEN" }
            }
        },
        {
            "btn_event_outdated", new()
            {
                { "fr", "MISE À JOUR REQUISE" },
                { "en", "UPDATE REQUIRED" },
                { "es", "ACTUALIZACIÓN REQUERIDA" },
                { "it", "AGGIORNAMENTO RICHIESTO" },
                { "de", "UPDATE ERFORDERLICH" }
            }
        },
        {
            "outdated_status", new()
            {
                { "fr", "CONNECTEUR TROP ANCIEN POUR CET OPEN — mettez à jour" },
                { "en", "CONNECTOR TOO OLD FOR THIS OPEN — please update" },
                { "es", "CONECTOR DEMASIADO ANTIGUO PARA ESTE OPEN — actualice" },
                { "it", "CONNETTORE TROPPO VECCHIO PER QUESTO OPEN — aggiorna" },
                { "de", "CONNECTOR ZU ALT FÜR DIESEN OPEN — bitte aktualisieren" }
            }
        },
        {
            "outdated_open_download", new()
            {
                { "fr", "Ouvrir la page de téléchargement du connecteur ?" },
                { "en", "Open the connector download page?" },
                { "es", "¿Abrir la página de descarga del conector?" },
                { "it", "Aprire la pagina di download del connettore?" },
                { "de", "Download-Seite des Connectors öffnen?" }
            }
        },
        {
            "confirm_close_live", new()
            {
                { "fr", "Fermer les overlays Direction de course et Radio ?\n\nSi une course est en cours, vous ne recevrez plus les drapeaux ni les messages." },
                { "en", "Close the Race Control and Race Radio overlays?\n\nIf a race is running you will no longer receive flags or messages." },
                { "es", "¿Cerrar los overlays de Dirección de carrera y Radio?\n\nSi hay una carrera en curso, dejará de recibir banderas y mensajes." },
                { "it", "Chiudere gli overlay Direzione gara e Radio?\n\nSe una gara è in corso non riceverai più bandiere né messaggi." },
                { "de", "Rennleitung- und Funk-Overlays schließen?\n\nLäuft ein Rennen, erhalten Sie keine Flaggen und Nachrichten mehr." }
            }
        },
        {
            "deepdiag_row_dupes", new()
            {
                { "fr", "Copies parasites du plugin (à supprimer)" },
                { "en", "Stray plugin copies (to remove)" }
            }
        },
        {
            "deepdiag_verdict_dupes", new()
            {
                { "fr", "⚠ Des copies parasites du plugin traînent dans le dossier Plugins (« … (1).dll », souvent bloquées par Windows) — elles viennent de copies manuelles et peuvent perturber le chargement. Cliquez « Nettoyer », puis redémarrez LMU." },
                { "en", "⚠ Stray copies of the plugin sit in the Plugins folder (“… (1).dll”, often blocked by Windows) — they come from manual copies and can disturb loading. Click “Clean up”, then restart LMU." },
                { "es", "⚠ Hay copias parásitas del plugin en Plugins («… (1).dll»). Pulse «Limpiar» y reinicie LMU." },
                { "it", "⚠ Copie parassite del plugin in Plugins («… (1).dll»). Clicca «Pulisci» e riavvia LMU." },
                { "de", "⚠ Überflüssige Plugin-Kopien in Plugins („… (1).dll“). „Bereinigen“ klicken, dann LMU neu starten." }
            }
        },
        {
            "deepdiag_btn_dupes", new()
            {
                { "fr", "Nettoyer" },
                { "en", "Clean up" },
                { "es", "Limpiar" },
                { "it", "Pulisci" },
                { "de", "Bereinigen" }
            }
        },
        {
            "display_mode_label", new()
            {
                { "fr", "Affichage LMU" },
                { "en", "LMU display" },
                { "es", "Pantalla LMU" },
                { "it", "Schermo LMU" },
                { "de", "LMU-Anzeige" }
            }
        },
        {
            "display_mode_borderless", new()
            {
                { "fr", "Sans bordure" },
                { "en", "Borderless" },
                { "es", "Sin bordes" },
                { "it", "Senza bordi" },
                { "de", "Randlos" }
            }
        },
        {
            "display_mode_windowed", new()
            {
                { "fr", "Fenêtré" },
                { "en", "Windowed" },
                { "es", "Ventana" },
                { "it", "Finestra" },
                { "de", "Fenster" }
            }
        },
        {
            "display_mode_from_config", new()
            {
                { "fr", "réglage LMU" },
                { "en", "LMU setting" },
                { "es", "ajuste LMU" },
                { "it", "impostazione LMU" },
                { "de", "LMU-Einstellung" }
            }
        },
        {
            "display_mode_unknown", new()
            {
                { "fr", "inconnu" },
                { "en", "unknown" },
                { "es", "desconocido" },
                { "it", "sconosciuto" },
                { "de", "unbekannt" }
            }
        },
        {
            "lmu_exclusive_fs_status", new()
            {
                { "fr", "LMU en plein écran exclusif — overlays invisibles" },
                { "en", "LMU in exclusive fullscreen — overlays invisible" },
                { "es", "LMU en pantalla completa exclusiva — overlays invisibles" },
                { "it", "LMU a schermo intero esclusivo — overlay invisibili" },
                { "de", "LMU im exklusiven Vollbild — Overlays unsichtbar" }
            }
        },
        {
            "lmu_exclusive_fs_balloon", new()
            {
                { "fr", "Le Mans Ultimate tourne en PLEIN ÉCRAN EXCLUSIF : les overlays DORROVIK (drapeaux, radio) ne peuvent pas s'afficher par-dessus. Passez l'affichage du jeu en « Sans bordure » (Borderless) dans les options graphiques de LMU." },
                { "en", "Le Mans Ultimate is running in EXCLUSIVE FULLSCREEN: DORROVIK overlays (flags, radio) cannot be displayed on top. Switch the game display to “Borderless” in LMU graphics settings." },
                { "es", "Le Mans Ultimate está en PANTALLA COMPLETA EXCLUSIVA: los overlays DORROVIK no pueden mostrarse. Cambie a «Sin bordes» (Borderless) en los ajustes gráficos de LMU." },
                { "it", "Le Mans Ultimate è a SCHERMO INTERO ESCLUSIVO: gli overlay DORROVIK non possono essere mostrati. Passa a «Senza bordi» (Borderless) nelle impostazioni grafiche di LMU." },
                { "de", "Le Mans Ultimate läuft im EXKLUSIVEN VOLLBILD: DORROVIK-Overlays können nicht angezeigt werden. In den LMU-Grafikeinstellungen auf „Randlos“ (Borderless) umstellen." }
            }
        },
        {
            "vcrt_missing_status", new()
            {
                { "fr", "Composant Windows manquant — cliquez Diagnostic" },
                { "en", "Missing Windows component — click Diagnostic" },
                { "es", "Falta un componente de Windows — pulse Diagnóstico" },
                { "it", "Componente Windows mancante — clicca Diagnostica" },
                { "de", "Windows-Komponente fehlt — Diagnose klicken" }
            }
        },
        {
            "deepdiag_row_vcrt", new()
            {
                { "fr", "Runtime Visual C++ 2013 (msvcr120.dll)" },
                { "en", "Visual C++ 2013 runtime (msvcr120.dll)" }
            }
        },
        {
            "deepdiag_row_vcrt_ok", new()
            {
                { "fr", "Présent — le plugin peut être chargé par LMU" },
                { "en", "Present — LMU can load the plugin" }
            }
        },
        {
            "deepdiag_row_vcrt_missing", new()
            {
                { "fr", "ABSENT — LMU ne peut charger aucun plugin (dépendance de la DLL)" },
                { "en", "MISSING — LMU cannot load any plugin (DLL dependency)" }
            }
        },
        {
            "deepdiag_verdict_vcrt", new()
            {
                { "fr", "⚠ Le runtime Microsoft Visual C++ 2013 (msvcr120.dll) est absent de Windows. Le plugin en dépend : LMU ne peut donc charger AUCUN plugin, même parfaitement installé. Cliquez « Installer le runtime » (installeur Microsoft déjà présent dans le dossier LMU, une validation Windows sera demandée), puis redémarrez LMU." },
                { "en", "⚠ The Microsoft Visual C++ 2013 runtime (msvcr120.dll) is missing from Windows. The plugin depends on it: LMU cannot load ANY plugin, even a perfectly installed one. Click “Install runtime” (Microsoft installer already in the LMU folder, Windows will ask for confirmation), then restart LMU." },
                { "es", "⚠ Falta el runtime Microsoft Visual C++ 2013 (msvcr120.dll). El plugin depende de él: LMU no puede cargar NINGÚN plugin. Pulse «Instalar runtime» y reinicie LMU." },
                { "it", "⚠ Manca il runtime Microsoft Visual C++ 2013 (msvcr120.dll). Il plugin ne dipende: LMU non può caricare NESSUN plugin. Clicca «Installa runtime» e riavvia LMU." },
                { "de", "⚠ Die Microsoft Visual C++ 2013 Runtime (msvcr120.dll) fehlt. Das Plugin benötigt sie: LMU kann KEIN Plugin laden. „Runtime installieren“ klicken, dann LMU neu starten." }
            }
        },
        {
            "deepdiag_btn_vcrt", new()
            {
                { "fr", "Installer le runtime" },
                { "en", "Install runtime" },
                { "es", "Instalar runtime" },
                { "it", "Installa runtime" },
                { "de", "Runtime installieren" }
            }
        },
        {
            "deepdiag_vcrt_manual", new()
            {
                { "fr", "L'installation automatique n'a pas abouti (validation Windows refusée ou installeur absent). La page de téléchargement Microsoft a été ouverte : installez « Visual C++ Redistributable 2013 x64 », puis redémarrez LMU." },
                { "en", "Automatic installation did not complete (Windows prompt refused or installer missing). The Microsoft download page was opened: install “Visual C++ Redistributable 2013 x64”, then restart LMU." }
            }
        },
        {
            "ctx_local_session", new()
            {
                { "fr", "Session locale" },
                { "en", "Local session" },
                { "es", "Sesión local" },
                { "it", "Sessione locale" },
                { "de", "Lokale Session" }
            }
        },
        {
            "ctx_online", new()
            {
                { "fr", "En ligne" },
                { "en", "Online" },
                { "es", "En línea" },
                { "it", "Online" },
                { "de", "Online" }
            }
        },
        {
            "ctx_practice", new()
            {
                { "fr", "Essais" },
                { "en", "Practice" },
                { "es", "Práctica" },
                { "it", "Prove" },
                { "de", "Training" }
            }
        },
        {
            "ctx_qualify", new()
            {
                { "fr", "Qualifications" },
                { "en", "Qualifying" },
                { "es", "Clasificación" },
                { "it", "Qualifiche" },
                { "de", "Qualifying" }
            }
        },
        {
            "ctx_race", new()
            {
                { "fr", "Course" },
                { "en", "Race" },
                { "es", "Carrera" },
                { "it", "Gara" },
                { "de", "Rennen" }
            }
        },
        {
            "ctx_warmup", new()
            {
                { "fr", "Warm-up" },
                { "en", "Warm-up" },
                { "es", "Warm-up" },
                { "it", "Warm-up" },
                { "de", "Warm-up" }
            }
        },
        {
            "ctx_cuts_unknown", new()
            {
                { "fr", "Cuts : illisibles ⚠" },
                { "en", "Cuts: unreadable ⚠" },
                { "es", "Cortes: ilegibles ⚠" },
                { "it", "Tagli: illeggibili ⚠" },
                { "de", "Cuts: nicht lesbar ⚠" }
            }
        },
        {
            "lap_refused_prefix", new()
            {
                { "fr", "tour NON retenu" },
                { "en", "lap NOT counted" },
                { "es", "vuelta NO contada" },
                { "it", "giro NON contato" },
                { "de", "Runde NICHT gewertet" }
            }
        },
        {
            "lap_refused_sectors", new()
            {
                { "fr", "le jeu n'a pas chronométré un secteur (sortie des limites de piste au passage de la ligne de secteur)" },
                { "en", "the game did not time one sector (track limits exceeded when crossing the sector line)" },
                { "es", "el juego no cronometró un sector (límites de pista superados al cruzar la línea de sector)" },
                { "it", "il gioco non ha cronometrato un settore (limiti di pista superati sulla linea di settore)" },
                { "de", "das Spiel hat einen Sektor nicht gemessen (Streckenbegrenzung beim Überfahren der Sektorlinie überschritten)" }
            }
        },
        {
            "lap_refused_cuts_missing", new()
            {
                { "fr", "les règles de cut du jeu n'ont pas pu être lues" },
                { "en", "the game's cut rules could not be read" },
                { "es", "no se pudieron leer las reglas de corte del juego" },
                { "it", "impossibile leggere le regole di taglio del gioco" },
                { "de", "die Cut-Regeln des Spiels konnten nicht gelesen werden" }
            }
        },
        {
            "lap_refused_cuts_rules", new()
            {
                { "fr", "règles de cut non conformes (« Default » ou « Strict » requis)" },
                { "en", "non-compliant cut rules (“Default” or “Strict” required)" },
                { "es", "reglas de corte no conformes (se requiere «Default» o «Strict»)" },
                { "it", "regole di taglio non conformi (richiesto «Default» o «Strict»)" },
                { "de", "Cut-Regeln nicht konform („Default“ oder „Strict“ erforderlich)" }
            }
        },
        {
            "lap_refused_duration", new()
            {
                { "fr", "durée du tour hors limites (30 s à 10 min)" },
                { "en", "lap duration out of bounds (30 s to 10 min)" },
                { "es", "duración de la vuelta fuera de límites (30 s a 10 min)" },
                { "it", "durata del giro fuori limiti (da 30 s a 10 min)" },
                { "de", "Rundendauer außerhalb der Grenzen (30 s bis 10 min)" }
            }
        },
        {
            "lap_refused_too_fast", new()
            {
                { "fr", "temps anormalement rapide par rapport au record du circuit" },
                { "en", "time abnormally fast compared with the track record" },
                { "es", "tiempo anormalmente rápido respecto al récord del circuito" },
                { "it", "tempo anormalmente veloce rispetto al record del circuito" },
                { "de", "Zeit ungewöhnlich schnell im Vergleich zum Streckenrekord" }
            }
        },
        {
            "lap_refused_unknown_track", new()
            {
                { "fr", "circuit non reconnu par le site" },
                { "en", "track not recognised by the site" },
                { "es", "circuito no reconocido por el sitio" },
                { "it", "circuito non riconosciuto dal sito" },
                { "de", "Strecke von der Website nicht erkannt" }
            }
        },
        {
            "lap_refused_abandoned", new()
            {
                { "fr", "envoi impossible après plusieurs essais (connexion ou site indisponible)" },
                { "en", "could not be sent after several attempts (connection or site unavailable)" },
                { "es", "no se pudo enviar tras varios intentos (conexión o sitio no disponible)" },
                { "it", "invio impossibile dopo vari tentativi (connessione o sito non disponibile)" },
                { "de", "Senden nach mehreren Versuchen nicht möglich (Verbindung oder Website nicht verfügbar)" }
            }
        },
        {
            "lap_refused_other", new()
            {
                { "fr", "refusé par le site" },
                { "en", "refused by the site" },
                { "es", "rechazada por el sitio" },
                { "it", "rifiutato dal sito" },
                { "de", "von der Website abgelehnt" }
            }
        },
        {
            "local_lax_cuts_status", new()
            {
                { "fr", "CUTS non conformes (« Default » ou « Strict » requis) — chronos NON envoyés" },
                { "en", "Non-compliant CUTS (“Default” or “Strict” required) — laps NOT sent" },
                { "es", "CORTES ≠ «DEFAULT» — vueltas NO enviadas al servidor" },
                { "it", "TAGLI ≠ «DEFAULT» — giri NON inviati al server" },
                { "de", "CUTS ≠ „DEFAULT“ — Runden werden NICHT gesendet" }
            }
        },
        {
            "local_lax_cuts_balloon", new()
            {
                { "fr", "Cette session ne tourne pas avec les règles de cut « Default » ou « Strict » : vos chronos ne seront PAS envoyés au leaderboard. Quittez la session — le connecteur remettra un réglage conforme au menu." },
                { "en", "This session is not running the “Default” or “Strict” cut rules: your laps will NOT be sent to the leaderboard. Leave the session — the connector will restore a compliant setting at the menu." },
                { "es", "Esta sesión local tiene los CORTES DESACTIVADOS. Sus vueltas se marcarán como no conformes. Salga de la sesión: el conector reactivará los cortes en el menú." },
                { "it", "Questa sessione locale ha i TAGLI DISATTIVATI. I giri saranno segnati non conformi. Esci dalla sessione: il connettore riattiverà i tagli al menu." },
                { "de", "Diese lokale Session läuft mit DEAKTIVIERTEN CUTS. Ihre Runden werden als nicht konform markiert. Verlassen Sie die Session: der Connector aktiviert die Cuts im Menü wieder." }
            }
        },
        {
            "cutrules_enforced_balloon", new()
            {
                { "fr", "Les règles de cut ont été remises sur « Default » pour votre session locale (réglage DORLERIO — requis pour la remontée des chronos)." },
                { "en", "Cut rules were set back to “Default” for your local session (DORLERIO setting — required for lap submission)." },
                { "es", "Las reglas de corte estaban desactivadas: el conector las reactivó para su sesión local (ajuste DORLERIO)." },
                { "it", "Le regole di taglio erano disattivate: il connettore le ha riattivate per la sessione locale (impostazione DORLERIO)." },
                { "de", "Die Cut-Regeln waren deaktiviert: der Connector hat sie für Ihre lokale Session wieder aktiviert (DORLERIO-Einstellung)." }
            }
        },
        {
            "status_connected_template", new()
            {
                { "fr", "● Connecté · {0} · {1} tour(s) envoyé(s) · {2} en file" },
                { "en", "● Connected · {0} · {1} lap(s) sent · {2} queued" }
            }
        },
        {
            "status_connected", new()
            {
                { "fr", "● Connecté" },
                { "en", "● Connected" },
                { "es", "● Conectado" },
                { "it", "● Connesso" },
                { "de", "● Verbunden" },
                { "nl", "● Verbonden" },
                { "pt", "● Conectado" },
                { "pl", "● Połączony" },
                { "sk", "● Pripojený" },
                { "da", "● Forbundet" }
            }
        },
        {
            "status_error_see_logs", new()
            {
                { "fr", "● Erreur — voir les logs" },
                { "en", "● Error — see logs" }
            }
        },
        {
            "diag_dialog_title", new()
            {
                { "fr", "Envoyer un diagnostic" },
                { "en", "Send a diagnostic report" }
            }
        },
        {
            "diag_dialog_prompt", new()
            {
                { "fr", "Décrivez le problème (LMU non détecté, overlay invisible, etc.) :" },
                { "en", "Describe the issue (LMU not detected, overlay invisible, etc.):" }
            }
        },
        {
            "diag_send", new()
            {
                { "fr", "Envoyer" },
                { "en", "Send" }
            }
        },
        {
            "diag_cancel", new()
            {
                { "fr", "Annuler" },
                { "en", "Cancel" }
            }
        },
        {
            "diag_sent_title", new()
            {
                { "fr", "Diagnostic envoyé" },
                { "en", "Diagnostic sent" },
                { "es", "Diagnóstico enviado" },
                { "it", "Diagnostica inviata" },
                { "de", "Diagnose gesendet" },
                { "nl", "Diagnose verzonden" },
                { "pt", "Diagnóstico enviado" },
                { "pl", "Diagnostyka wysłana" },
                { "sk", "Diagnostika odoslaná" },
                { "da", "Diagnose sendt" }
            }
        },
        {
            "diag_sent_body", new()
            {
                { "fr", "Diagnostic envoyé à Guardian." },
                { "en", "Diagnostic sent to Guardian." },
                { "es", "Diagnóstico enviado a Guardian." },
                { "it", "Diagnostica inviata a Guardian." },
                { "de", "Diagnose an Guardian gesendet." },
                { "nl", "Diagnose verzonden naar Guardian." },
                { "pt", "Diagnóstico enviado para Guardian." },
                { "pl", "Diagnostyka wysłana do Guardian." },
                { "sk", "Diagnostika odoslaná do Guardian." },
                { "da", "Diagnose sendt til Guardian." }
            }
        },
        {
            "diag_send_failed_title", new()
            {
                { "fr", "Échec de l'envoi" },
                { "en", "Send failed" },
                { "es", "Error al enviar" },
                { "it", "Invio non riuscito" },
                { "de", "Senden fehlgeschlagen" },
                { "nl", "Verzenden mislukt" },
                { "pt", "Falha no envio" },
                { "pl", "Wysyłanie nie powiodło się" },
                { "sk", "Odoslanie zlyhalo" },
                { "da", "Afsendelse mislykkedes" }
            }
        },
        {
            "chk_vr_overlays_enabled", new()
            {
                { "fr", "Overlays VR (SteamVR)" },
                { "en", "VR overlays (SteamVR)" },
                { "es", "Overlays VR (SteamVR)" },
                { "it", "Overlay VR (SteamVR)" },
                { "de", "VR-Overlays (SteamVR)" },
                { "nl", "VR-overlays (SteamVR)" },
                { "pt", "Overlays VR (SteamVR)" },
                { "pl", "Nakładki VR (SteamVR)" },
                { "sk", "VR overlayy (SteamVR)" },
                { "da", "VR overlays (SteamVR)" }
            }
        },
        {
            "section_vr_adjust", new()
            {
                { "fr", "CASQUE VR — RÉGLAGE OVERLAYS" },
                { "en", "VR HEADSET — OVERLAY ADJUSTMENT" },
                { "es", "CASCO VR — AJUSTE OVERLAYS" },
                { "it", "VISORE VR — REGOLAZIONE OVERLAY" },
                { "de", "VR-HEADSET — OVERLAY-EINSTELLUNG" },
                { "nl", "VR-HEADSET — OVERLAY AANPASSING" },
                { "pt", "VR HEADSET — AJUSTE OVERLAYS" },
                { "pl", "GOGLE VR — REGULACJA NAKŁADEK" },
                { "sk", "VR HEADSET — ÚPRAVA OVERLAYY" },
                { "da", "VR HEADSET — OVERLAY JUSTERING" }
            }
        },
        {
            "vr_lbl_horizontal", new()
            {
                { "fr", "Horizontal" },
                { "en", "Horizontal" },
                { "es", "Horizontal" },
                { "it", "Orizzontale" },
                { "de", "Horizontal" },
                { "nl", "Horizontaal" },
                { "pt", "Horizontal" },
                { "pl", "Poziomo" },
                { "sk", "Vodorovne" },
                { "da", "Vandret" }
            }
        },
        {
            "vr_lbl_vertical", new()
            {
                { "fr", "Vertical" },
                { "en", "Vertical" },
                { "es", "Vertical" },
                { "it", "Verticale" },
                { "de", "Vertikal" },
                { "nl", "Verticaal" },
                { "pt", "Vertical" },
                { "pl", "Pionowo" },
                { "sk", "Zvisle" },
                { "da", "Lodret" }
            }
        },
        {
            "vr_lbl_depth", new()
            {
                { "fr", "Distance" },
                { "en", "Depth" },
                { "es", "Distancia" },
                { "it", "Distanza" },
                { "de", "Tiefe" },
                { "nl", "Diepte" },
                { "pt", "Distância" },
                { "pl", "Odległość" },
                { "sk", "Vzdialenosť" },
                { "da", "Afstand" }
            }
        },
        {
            "vr_lbl_size", new()
            {
                { "fr", "Taille" },
                { "en", "Size" },
                { "es", "Tamaño" },
                { "it", "Dimensione" },
                { "de", "Größe" },
                { "nl", "Grootte" },
                { "pt", "Tamanho" },
                { "pl", "Rozmiar" },
                { "sk", "Veľkosť" },
                { "da", "Størrelse" }
            }
        },
        {
            "vr_btn_recenter", new()
            {
                { "fr", "Recentrer" },
                { "en", "Recenter" },
                { "es", "Recentrar" },
                { "it", "Ricentra" },
                { "de", "Zentrieren" }
            }
        },
        {
            "vr_btn_reset", new()
            {
                { "fr", "Réinit." },
                { "en", "Reset" },
                { "es", "Reset" },
                { "it", "Reset" },
                { "de", "Reset" },
                { "nl", "Reset" },
                { "pt", "Reset" },
                { "pl", "Reset" },
                { "sk", "Reset" },
                { "da", "Nulstil" }
            }
        },
        {
            "vr_anchor_mobile", new()
            {
                { "fr", "Mobile" },
                { "en", "Mobile" },
                { "es", "Móvil" },
                { "it", "Mobile" },
                { "de", "Mobil" },
                { "nl", "Mobiel" },
                { "pt", "Móvel" },
                { "pl", "Ruchome" },
                { "sk", "Mobilné" },
                { "da", "Mobil" }
            }
        },
        {
            "vr_anchor_fixed", new()
            {
                { "fr", "Fixe" },
                { "en", "Fixed" },
                { "es", "Fijo" },
                { "it", "Fisso" },
                { "de", "Fest" },
                { "nl", "Vast" },
                { "pt", "Fixo" },
                { "pl", "Stałe" },
                { "sk", "Pevné" },
                { "da", "Fast" }
            }
        },
        {
            "vr_target_both", new()
            {
                { "fr", "Les deux" },
                { "en", "Both" },
                { "es", "Ambos" },
                { "it", "Entrambi" },
                { "de", "Beide" },
                { "nl", "Beide" },
                { "pt", "Ambos" },
                { "pl", "Oba" },
                { "sk", "Oba" },
                { "da", "Begge" }
            }
        },
        {
            "vr_btn_preview", new()
            {
                { "fr", "Aperçu" },
                { "en", "Preview" },
                { "es", "Vista previa" },
                { "it", "Anteprima" },
                { "de", "Vorschau" },
                { "nl", "Voorbeeld" },
                { "pt", "Pré-visualizar" },
                { "pl", "Podgląd" },
                { "sk", "Náhľad" },
                { "da", "Forhåndsvis" }
            }
        },
        {
            "vr_btn_preview_active", new()
            {
                { "fr", "Stop aperçu" },
                { "en", "Stop preview" },
                { "es", "Parar vista" },
                { "it", "Stop anteprima" },
                { "de", "Vorschau aus" },
                { "nl", "Stop voorbeeld" },
                { "pt", "Parar" },
                { "pl", "Zatrzymaj" },
                { "sk", "Zastaviť" },
                { "da", "Stop" }
            }
        },
        {
            "vr_runtime_status", new()
            {
                { "fr", "Runtime OpenXR = {0} : overlays VR invisibles en jeu" },
                { "en", "OpenXR runtime = {0}: VR overlays hidden in game" }
            }
        },
        {
            "vr_runtime_popup_title", new()
            {
                { "fr", "Overlays VR : runtime OpenXR" },
                { "en", "VR overlays: OpenXR runtime" }
            }
        },
        {
            "vr_runtime_popup_body", new()
            {
                { "fr", "Le runtime OpenXR actif de ce PC est {0}, pas SteamVR.\nLMU l'utilisera, même lancé depuis SteamVR, et les overlays DORROVIK disparaîtront en jeu (le son reste).\n\nPour les voir dans le casque : SteamVR > Paramètres > OpenXR > « Définir SteamVR comme runtime OpenXR », puis relancer LMU.\n(Retour arrière possible : logiciel du casque, ex. Meta Quest Link > Paramètres > Général > Runtime OpenXR.)" },
                { "en", "This PC's active OpenXR runtime is {0}, not SteamVR.\nLMU will use it, even when launched from SteamVR, and the DORROVIK overlays will disappear in game (sound still works).\n\nTo see them in the headset: SteamVR > Settings > OpenXR > \"Set SteamVR as OpenXR runtime\", then restart LMU.\n(You can switch back in your headset software, e.g. Meta Quest Link > Settings > General > OpenXR Runtime.)" }
            }
        },
        {
            "vr_unavailable_title", new()
            {
                { "fr", "VR indisponible" },
                { "en", "VR unavailable" },
                { "es", "VR no disponible" },
                { "it", "VR non disponibile" },
                { "de", "VR nicht verfügbar" },
                { "nl", "VR niet beschikbaar" },
                { "pt", "VR indisponível" },
                { "pl", "VR niedostępne" },
                { "sk", "VR nedostupné" },
                { "da", "VR utilgængelig" }
            }
        },
        {
            "vr_unavailable_body", new()
            {
                { "fr", "Impossible d'initialiser SteamVR. Vérifie qu'il est lancé puis réessaie." },
                { "en", "Could not initialise SteamVR. Make sure it is running and try again." },
                { "es", "No se pudo iniciar SteamVR. Asegúrate de que esté en ejecución e inténtalo de nuevo." },
                { "it", "Impossibile inizializzare SteamVR. Assicurati che sia in esecuzione e riprova." },
                { "de", "SteamVR konnte nicht initialisiert werden. Stelle sicher, dass es läuft und versuche es erneut." },
                { "nl", "Kon SteamVR niet initialiseren. Zorg dat het draait en probeer opnieuw." },
                { "pt", "Não foi possível iniciar o SteamVR. Verifica se está em execução e tenta novamente." },
                { "pl", "Nie można zainicjować SteamVR. Upewnij się, że jest uruchomiony i spróbuj ponownie." },
                { "sk", "Nepodarilo sa inicializovať SteamVR. Uistite sa, že beží, a skúste znova." },
                { "da", "Kunne ikke initialisere SteamVR. Sørg for, at det kører, og prøv igen." }
            }
        },
        {
            "vr_wip_title", new()
            {
                { "fr", "Bientôt disponible" },
                { "en", "Coming soon" },
                { "es", "Próximamente" },
                { "it", "Prossimamente" },
                { "de", "Bald verfügbar" },
                { "nl", "Binnenkort beschikbaar" },
                { "pt", "Em breve" },
                { "pl", "Wkrótce" },
                { "sk", "Čoskoro k dispozícii" },
                { "da", "Kommer snart" }
            }
        },
        {
            "vr_wip_body", new()
            {
                { "fr", "Les overlays VR sont en cours de développement et seront activés dans une prochaine version." },
                { "en", "VR overlays are in development and will be enabled in a future release." },
                { "es", "Los overlays VR están en desarrollo y se activarán en una versión futura." },
                { "it", "Gli overlay VR sono in sviluppo e saranno attivati in una prossima versione." },
                { "de", "VR-Overlays sind in Entwicklung und werden in einer zukünftigen Version aktiviert." },
                { "nl", "VR-overlays zijn in ontwikkeling en worden in een toekomstige versie geactiveerd." },
                { "pt", "Os overlays VR estão em desenvolvimento e serão ativados numa versão futura." },
                { "pl", "Nakładki VR są w trakcie opracowywania i zostaną włączone w przyszłej wersji." },
                { "sk", "VR overlayy sú vo vývoji a budú povolené v budúcej verzii." },
                { "da", "VR overlays er under udvikling og vil blive aktiveret i en fremtidig version." }
            }
        },
        {
            "diag_send_failed_body", new()
            {
                { "fr", "Le diagnostic n'a pas pu être envoyé à Guardian." },
                { "en", "The diagnostic could not be sent to Guardian." },
                { "es", "No se pudo enviar el diagnóstico a Guardian." },
                { "it", "Impossibile inviare la diagnostica a Guardian." },
                { "de", "Diagnose konnte nicht an Guardian gesendet werden." },
                { "nl", "De diagnose kon niet naar Guardian worden verzonden." },
                { "pt", "Não foi possível enviar o diagnóstico para Guardian." },
                { "pl", "Nie można wysłać diagnostyki do Guardian." },
                { "sk", "Diagnostiku sa nepodarilo odoslať do Guardian." },
                { "da", "Diagnosen kunne ikke sendes til Guardian." }
            }
        },
        {
            "btn_event_locked", new()
            {
                { "fr", "Event ●" },
                { "en", "Event ●" }
            }
        },
        {
            "btn_event_unlocked", new()
            {
                { "fr", "Event ✓ {0}" },
                { "en", "Event ✓ {0}" }
            }
        },
        {
            "event_status_checking", new()
            {
                { "fr", "Vérification…" },
                { "en", "Checking…" }
            }
        },
        {
            "event_status_not_registered_title", new()
            {
                { "fr", "Aucun événement actif" },
                { "en", "No active event" },
                { "es", "Sin evento activo" },
                { "it", "Nessun evento attivo" },
                { "de", "Kein aktives Event" },
                { "nl", "Geen actief evenement" },
                { "pt", "Sem evento ativo" },
                { "pl", "Brak aktywnego wydarzenia" },
                { "sk", "Žiadna aktívna udalosť" },
                { "da", "Ingen aktiv begivenhed" }
            }
        },
        {
            "event_status_not_registered_body", new()
            {
                { "fr", "Aucun événement n'est pour le moment activé." },
                { "en", "No event is currently active." },
                { "es", "Ningún evento está activo en este momento." },
                { "it", "Nessun evento è attualmente attivo." },
                { "de", "Aktuell ist kein Event aktiv." },
                { "nl", "Er is momenteel geen evenement actief." },
                { "pt", "Nenhum evento está ativo no momento." },
                { "pl", "Obecnie nie ma aktywnego wydarzenia." },
                { "sk", "Momentálne nie je aktívna žiadna udalosť." },
                { "da", "Ingen begivenhed er aktiv i øjeblikket." }
            }
        },
        {
            "event_status_check_failed_title", new()
            {
                { "fr", "Erreur de vérification" },
                { "en", "Verification error" }
            }
        },
        {
            "event_status_check_failed_body", new()
            {
                { "fr", "Impossible de vérifier votre inscription : {0}" },
                { "en", "Could not verify your registration: {0}" }
            }
        },
        {
            "race_ended_notice", new()
            {
                { "fr", "La course est terminée. Les overlays Race control et Race radio ont été fermés." },
                { "en", "The race has ended. Race control and Race radio overlays have been closed." }
            }
        }
    };
}
