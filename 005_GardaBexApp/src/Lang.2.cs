using System;
using System.Collections.Generic;

namespace GardaBex.App
{
    /// <summary>
    /// Traductions des textes du connecteur.
    /// Ordre: fr (défaut) → en → es → it → de → nl → da → pt → pl → sk.
    /// </summary>
    internal static partial class Lang
    {
#if false // older copies of CurrentLanguage, LanguageFlags and Translations; Lang.cs holds the current ones
        /// <summary>
        /// This starts as "fr", which matches the fallback language used in Get. Changing it here
        /// changes only the default, not the fallback. It is a plain static field read on every
        /// lookup, with no locking. A change from another thread is just seen by whichever later
        /// lookups happen to read the new value.
        /// </summary>
        public static string CurrentLanguage = "fr";

        /// <summary>
        /// Maps each supported language code to a flag code. The two differ only for "en"→"gb" and
        /// "da"→"dk". Its keys also act as the list of valid languages checked by SetLanguage. A
        /// new language must be added here, or SetLanguage will refuse it.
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

        /// <summary>
        /// Stored as key → (language code → text). Missing languages in an inner dictionary are
        /// allowed, and Get covers them with the French fallback, so every key should carry at
        /// least "fr". Templates use composite-format placeholders {0}, {1}…. Every language of a
        /// key should use the same indices, because the same arguments are passed whatever language
        /// is active. A literal brace in a text must be doubled when read through the formatting
        /// overload. Duplicate outer keys are not possible here, since the indexer initializer
        /// overwrites instead of throwing, so the later entry wins. Inner pairs use Add, and a
        /// duplicate language code in one entry throws at type initialisation.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Translations = new()
        {
            // === Texts connecteur (10 langues) ===
            ["pilot_name_label"] = new() {
                { "fr", "NOM DU PILOTE" }, { "en", "DRIVER NAME" }, { "es", "NOMBRE DEL PILOTO" },
                { "it", "NOME DEL PILOTA" }, { "de", "FAHRERNAME" }, { "nl", "NAAM VAN DE COUREUR" },
                { "da", "KØRERNAVN" }, { "pt", "NOME DO PILOTO" }, { "pl", "NAZWA KIEROWCY" },
                { "sk", "MENO JAZDCA" }
            },
            ["password_label"] = new() {
                { "fr", "MOT DE PASSE" }, { "en", "PASSWORD" }, { "es", "CONTRASEÑA" },
                { "it", "PASSWORD" }, { "de", "PASSWORT" }, { "nl", "WACHTWOORD" },
                { "da", "ADGANGSKODE" }, { "pt", "PALAVRA-PASSE" }, { "pl", "HASŁO" },
                { "sk", "HESLO" }
            },
            ["login_button"] = new() {
                { "fr", "SE CONNECTER" }, { "en", "LOG IN" }, { "es", "INICIAR SESIÓN" },
                { "it", "ACCEDI" }, { "de", "ANMELDEN" }, { "nl", "INLOGGEN" },
                { "da", "LOG IND" }, { "pt", "ENTRAR" }, { "pl", "ZALOGUJ SIĘ" },
                { "sk", "PRIHLÁSIŤ SA" }
            },
            ["logging_in"] = new() {
                { "fr", "CONNEXION..." }, { "en", "LOGGING IN..." }, { "es", "CONECTANDO..." },
                { "it", "ACCESSO..." }, { "de", "ANMELDUNG..." }, { "nl", "INLOGGEN..." },
                { "da", "LOGGER IND..." }, { "pt", "A ENTRAR..." }, { "pl", "LOGOWANIE..." },
                { "sk", "PRIHLASOVANIE..." }
            },
            ["disconnected"] = new() {
                { "fr", "Déconnecté" }, { "en", "Disconnected" }, { "es", "Desconectado" },
                { "it", "Disconnesso" }, { "de", "Getrennt" }, { "nl", "Niet verbonden" },
                { "da", "Afbrudt" }, { "pt", "Desconectado" }, { "pl", "Rozłączony" },
                { "sk", "Odpojený" }
            },
            ["connected"] = new() {
                { "fr", "Connecté" }, { "en", "Connected" }, { "es", "Conectado" },
                { "it", "Connesso" }, { "de", "Verbunden" }, { "nl", "Verbonden" },
                { "da", "Forbundet" }, { "pt", "Conectado" }, { "pl", "Połączony" },
                { "sk", "Pripojený" }
            },
            ["please_login"] = new() {
                { "fr", "Connectez-vous" }, { "en", "Please log in" }, { "es", "Inicie sesión" },
                { "it", "Effettua l'accesso" }, { "de", "Bitte anmelden" }, { "nl", "Log in" },
                { "da", "Log venligst ind" }, { "pt", "Faça login" }, { "pl", "Zaloguj się" },
                { "sk", "Prihláste sa" }
            },
            ["waiting_track"] = new() {
                { "fr", "En attente d'accès au circuit..." }, { "en", "Waiting for track access..." },
                { "es", "Esperando acceso al circuito..." }, { "it", "In attesa di accesso al circuito..." },
                { "de", "Warten auf Streckenzugang..." }, { "nl", "Wachten op toegang tot het circuit..." },
                { "da", "Venter på adgang til banen..." }, { "pt", "A aguardar acesso ao circuito..." },
                { "pl", "Oczekiwanie na dostęp do toru..." }, { "sk", "Čakanie na prístup na okruh..." }
            },
            ["connector_ready"] = new() {
                { "fr", "Connecteur prêt - Lancez LMU" }, { "en", "Connector ready - Launch LMU" },
                { "es", "Conector listo - Inicie LMU" }, { "it", "Connettore pronto - Avvia LMU" },
                { "de", "Connector bereit - LMU starten" }, { "nl", "Connector gereed - Start LMU" },
                { "da", "Connector klar - Start LMU" }, { "pt", "Conector pronto - Inicie o LMU" },
                { "pl", "Łącznik gotowy - Uruchom LMU" }, { "sk", "Konektor pripravený - Spustite LMU" }
            },
            ["waiting_lmu"] = new() {
                { "fr", "En attente de Le Mans Ultimate..." }, { "en", "Waiting for Le Mans Ultimate..." },
                { "es", "Esperando Le Mans Ultimate..." }, { "it", "In attesa di Le Mans Ultimate..." },
                { "de", "Warten auf Le Mans Ultimate..." }, { "nl", "Wachten op Le Mans Ultimate..." },
                { "da", "Venter på Le Mans Ultimate..." }, { "pt", "A aguardar Le Mans Ultimate..." },
                { "pl", "Oczekiwanie na Le Mans Ultimate..." }, { "sk", "Čakanie na Le Mans Ultimate..." }
            },
            ["lmu_connected"] = new() {
                { "fr", "LMU connecté" }, { "en", "LMU connected" }, { "es", "LMU conectado" },
                { "it", "LMU connesso" }, { "de", "LMU verbunden" }, { "nl", "LMU verbonden" },
                { "da", "LMU forbundet" }, { "pt", "LMU conectado" }, { "pl", "LMU połączone" },
                { "sk", "LMU pripojené" }
            },
            ["start_button"] = new() {
                { "fr", "DÉMARRER" }, { "en", "START" }, { "es", "INICIAR" },
                { "it", "AVVIA" }, { "de", "STARTEN" }, { "nl", "STARTEN" },
                { "da", "START" }, { "pt", "INICIAR" }, { "pl", "START" },
                { "sk", "ŠTART" }
            },
            ["stop_button"] = new() {
                { "fr", "ARRÊTER" }, { "en", "STOP" }, { "es", "DETENER" },
                { "it", "FERMA" }, { "de", "STOPPEN" }, { "nl", "STOPPEN" },
                { "da", "STOP" }, { "pt", "PARAR" }, { "pl", "STOP" },
                { "sk", "ZASTAVIŤ" }
            },
            ["download_button"] = new() {
                { "fr", "TÉLÉCHARGER" }, { "en", "DOWNLOAD" }, { "es", "DESCARGAR" },
                { "it", "SCARICA" }, { "de", "HERUNTERLADEN" }, { "nl", "DOWNLOADEN" },
                { "da", "DOWNLOAD" }, { "pt", "TRANSFERIR" }, { "pl", "POBIERZ" },
                { "sk", "STIAHNUŤ" }
            },
            ["copy"] = new() {
                { "fr", "Copier" }, { "en", "Copy" }, { "es", "Copiar" },
                { "it", "Copia" }, { "de", "Kopieren" }, { "nl", "Kopiëren" },
                { "da", "Kopiér" }, { "pt", "Copiar" }, { "pl", "Kopiuj" },
                { "sk", "Kopírovať" }
            },
            ["new_version_available"] = new() {
                { "fr", "Nouvelle version disponible!" }, { "en", "New version available!" },
                { "es", "¡Nueva versión disponible!" }, { "it", "Nuova versione disponibile!" },
                { "de", "Neue Version verfügbar!" }, { "nl", "Nieuwe versie beschikbaar!" },
                { "da", "Ny version tilgængelig!" }, { "pt", "Nova versão disponível!" },
                { "pl", "Nowa wersja dostępna!" }, { "sk", "Nová verzia dostupná!" }
            },
            ["new_version_x"] = new() {
                { "fr", "Nouvelle version {0} disponible!" }, { "en", "New version {0} available!" },
                { "es", "¡Nueva versión {0} disponible!" }, { "it", "Nuova versione {0} disponibile!" },
                { "de", "Neue Version {0} verfügbar!" }, { "nl", "Nieuwe versie {0} beschikbaar!" },
                { "da", "Ny version {0} tilgængelig!" }, { "pt", "Nova versão {0} disponível!" },
                { "pl", "Nowa wersja {0} dostępna!" }, { "sk", "Nová verzia {0} dostupná!" }
            },
            ["overlay_streamer"] = new() {
                { "fr", "OVERLAY STREAMER" }, { "en", "STREAMER OVERLAY" }, { "es", "OVERLAY STREAMER" },
                { "it", "OVERLAY STREAMER" }, { "de", "STREAMER OVERLAY" }, { "nl", "STREAMER OVERLAY" },
                { "da", "STREAMER OVERLAY" }, { "pt", "OVERLAY STREAMER" }, { "pl", "OVERLAY STREAMER" },
                { "sk", "OVERLAY STREAMER" }
            },
            ["overlay_leaderboard"] = new() {
                { "fr", "OVERLAY CLASSEMENT CHRONOS" }, { "en", "LAP TIMES LEADERBOARD OVERLAY" },
                { "es", "OVERLAY CLASIFICACIÓN CRONOS" }, { "it", "OVERLAY CLASSIFICA TEMPI" },
                { "de", "RUNDENZEITEN-RANGLISTE OVERLAY" }, { "nl", "RONDETIJDEN RANGLIJST OVERLAY" },
                { "da", "OMGANGSTIDER RANGLISTE OVERLAY" }, { "pt", "OVERLAY CLASSIFICAÇÃO DE TEMPOS" },
                { "pl", "OVERLAY RANKING CZASÓW" }, { "sk", "OVERLAY REBRÍČEK ČASOV" }
            },
            ["overlay_career"] = new() {
                { "fr", "OVERLAY CARRIÈRE" }, { "en", "CAREER OVERLAY" }, { "es", "OVERLAY CARRERA" },
                { "it", "OVERLAY CARRIERA" }, { "de", "KARRIERE OVERLAY" }, { "nl", "CARRIÈRE OVERLAY" },
                { "da", "KARRIERE OVERLAY" }, { "pt", "OVERLAY CARREIRA" }, { "pl", "OVERLAY KARIERY" },
                { "sk", "OVERLAY KARIÉRA" }
            },
            ["enable_overlay"] = new() {
                { "fr", "Activer l'overlay" }, { "en", "Enable overlay" }, { "es", "Activar overlay" },
                { "it", "Attiva overlay" }, { "de", "Overlay aktivieren" }, { "nl", "Overlay inschakelen" },
                { "da", "Aktivér overlay" }, { "pt", "Ativar overlay" }, { "pl", "Włącz overlay" },
                { "sk", "Zapnúť overlay" }
            },
            ["enable_leaderboard"] = new() {
                { "fr", "Activer le classement" }, { "en", "Enable leaderboard" }, { "es", "Activar clasificación" },
                { "it", "Attiva classifica" }, { "de", "Rangliste aktivieren" }, { "nl", "Ranglijst inschakelen" },
                { "da", "Aktivér rangliste" }, { "pt", "Ativar classificação" }, { "pl", "Włącz ranking" },
                { "sk", "Zapnúť rebríček" }
            },
            ["enable_career"] = new() {
                { "fr", "Afficher la carrière" }, { "en", "Show career" }, { "es", "Mostrar carrera" },
                { "it", "Mostra carriera" }, { "de", "Karriere anzeigen" }, { "nl", "Carrière weergeven" },
                { "da", "Vis karriere" }, { "pt", "Mostrar carreira" }, { "pl", "Pokaż karierę" },
                { "sk", "Zobraziť kariéru" }
            },
            ["overlay_delta_cover"] = new() {
                { "fr", "CACHE DELTA" }, { "en", "DELTA COVER" }, { "es", "OCULTAR DELTA" },
                { "it", "COPERTURA DELTA" }, { "de", "DELTA ABDECKUNG" }, { "nl", "DELTA DEKKING" },
                { "da", "DELTA DÆKNING" }, { "pt", "COBERTURA DELTA" }, { "pl", "POKRYWA DELTA" },
                { "sk", "KRYTIE DELTA" }
            },
            ["overlay_race_control"] = new() {
                { "fr", "DORLERIO CONTROL" }, { "en", "DORLERIO CONTROL" }, { "es", "DORLERIO CONTROL" },
                { "it", "DORLERIO CONTROL" }, { "de", "DORLERIO CONTROL" }, { "nl", "DORLERIO CONTROL" },
                { "da", "DORLERIO CONTROL" }, { "pt", "DORLERIO CONTROL" }, { "pl", "DORLERIO CONTROL" },
                { "sk", "DORLERIO CONTROL" }
            },
            ["enable_delta_cover"] = new() {
                { "fr", "Cacher le delta du jeu" }, { "en", "Hide game delta" }, { "es", "Ocultar delta del juego" },
                { "it", "Nascondi delta gioco" }, { "de", "Spiel-Delta ausblenden" }, { "nl", "Spel-delta verbergen" },
                { "da", "Skjul spil-delta" }, { "pt", "Esconder delta do jogo" }, { "pl", "Ukryj deltę gry" },
                { "sk", "Skryť herný delta" }
            },
            ["size"] = new() {
                { "fr", "Taille" }, { "en", "Size" }, { "es", "Tamaño" },
                { "it", "Dimensione" }, { "de", "Größe" }, { "nl", "Grootte" },
                { "da", "Størrelse" }, { "pt", "Tamanho" }, { "pl", "Rozmiar" },
                { "sk", "Veľkosť" }
            },
            ["color"] = new() {
                { "fr", "Couleur" }, { "en", "Color" }, { "es", "Color" },
                { "it", "Colore" }, { "de", "Farbe" }, { "nl", "Kleur" },
                { "da", "Farve" }, { "pt", "Cor" }, { "pl", "Kolor" },
                { "sk", "Farba" }
            },
            ["opacity"] = new() {
                { "fr", "Opacité" }, { "en", "Opacity" }, { "es", "Opacidad" },
                { "it", "Opacità" }, { "de", "Deckkraft" }, { "nl", "Dekking" },
                { "da", "Gennemsigtighed" }, { "pt", "Opacidade" }, { "pl", "Przezroczystość" },
                { "sk", "Priehľadnosť" }
            },
            ["overlays_streamer"] = new() {
                { "fr", "Overlays Streamer" }, { "en", "Streamer Overlays" }, { "es", "Overlays Streamer" },
                { "it", "Overlay Streamer" }, { "de", "Streamer Overlays" }, { "nl", "Streamer Overlays" },
                { "da", "Streamer Overlays" }, { "pt", "Overlays Streamer" }, { "pl", "Overlay Streamer" },
                { "sk", "Overlay Streamer" }
            },
            ["overlays_open_champ"] = new() {
                { "fr", "Overlays Open/Champ" }, { "en", "Open/Champ Overlays" }, { "es", "Overlays Open/Champ" },
                { "it", "Overlay Open/Champ" }, { "de", "Open/Champ Overlays" }, { "nl", "Open/Champ Overlays" },
                { "da", "Open/Champ Overlays" }, { "pt", "Overlays Open/Champ" }, { "pl", "Overlay Open/Champ" },
                { "sk", "Overlay Open/Champ" }
            },
            ["overlay_connection"] = new() {
                { "fr", "INDICATEUR CONNEXION" }, { "en", "CONNECTION INDICATOR" }, { "es", "INDICADOR CONEXIÓN" },
                { "it", "INDICATORE CONNESSIONE" }, { "de", "VERBINDUNGSANZEIGE" }, { "nl", "VERBINDINGSINDICATOR" },
                { "da", "FORBINDELSESINDIKATOR" }, { "pt", "INDICADOR CONEXÃO" }, { "pl", "WSKAŹNIK POŁĄCZENIA" },
                { "sk", "INDIKÁTOR PRIPOJENIA" }
            },
            ["checkin_button"] = new() {
                { "fr", "CHECK-IN" }, { "en", "CHECK-IN" }, { "es", "CHECK-IN" },
                { "it", "CHECK-IN" }, { "de", "CHECK-IN" }, { "nl", "CHECK-IN" },
                { "da", "CHECK-IN" }, { "pt", "CHECK-IN" }, { "pl", "CHECK-IN" },
                { "sk", "CHECK-IN" }
            },
            ["checkin_status_waiting"] = new() {
                { "fr", "En attente de course live..." }, { "en", "Waiting for live race..." },
                { "es", "Esperando carrera en vivo..." }, { "it", "In attesa di gara live..." },
                { "de", "Warten auf Live-Rennen..." }, { "nl", "Wachten op live race..." },
                { "da", "Venter på live løb..." }, { "pt", "Aguardando corrida ao vivo..." },
                { "pl", "Oczekiwanie na wyścig..." }, { "sk", "Čakanie na preteky..." }
            },
            ["checkin_status_ok"] = new() {
                { "fr", "Connecté à la direction de course" }, { "en", "Connected to race control" },
                { "es", "Conectado al control de carrera" }, { "it", "Connesso alla direzione gara" },
                { "de", "Mit Rennleitung verbunden" }, { "nl", "Verbonden met wedstrijdleiding" },
                { "da", "Forbundet til race kontrol" }, { "pt", "Conectado ao controle de corrida" },
                { "pl", "Połączono z kontrolą wyścigu" }, { "sk", "Pripojené k riadeniu pretekov" }
            },
            ["laps_recorded"] = new() {
                { "fr", "Tours enregistrés: {0}" }, { "en", "Laps recorded: {0}" },
                { "es", "Vueltas registradas: {0}" }, { "it", "Giri registrati: {0}" },
                { "de", "Aufgezeichnete Runden: {0}" }, { "nl", "Geregistreerde rondes: {0}" },
                { "da", "Registrerede omgange: {0}" }, { "pt", "Voltas registadas: {0}" },
                { "pl", "Zarejestrowane okrążenia: {0}" }, { "sk", "Zaznamenané kolá: {0}" }
            },
            ["record"] = new() {
                { "fr", "Record: {0}" }, { "en", "Record: {0}" }, { "es", "Récord: {0}" },
                { "it", "Record: {0}" }, { "de", "Rekord: {0}" }, { "nl", "Record: {0}" },
                { "da", "Rekord: {0}" }, { "pt", "Recorde: {0}" }, { "pl", "Rekord: {0}" },
                { "sk", "Rekord: {0}" }
            },
            ["record_category"] = new() {
                { "fr", "RECORD CATÉGORIE!" }, { "en", "CATEGORY RECORD!" }, { "es", "¡RÉCORD DE CATEGORÍA!" },
                { "it", "RECORD CATEGORIA!" }, { "de", "KATEGORIEREKORD!" }, { "nl", "CATEGORIE RECORD!" },
                { "da", "KATEGORIREKORD!" }, { "pt", "RECORDE DA CATEGORIA!" }, { "pl", "REKORD KATEGORII!" },
                { "sk", "REKORD KATEGÓRIE!" }
            },
            ["record_car"] = new() {
                { "fr", "RECORD VOITURE!" }, { "en", "CAR RECORD!" }, { "es", "¡RÉCORD DE COCHE!" },
                { "it", "RECORD AUTO!" }, { "de", "FAHRZEUGREKORD!" }, { "nl", "AUTORECORD!" },
                { "da", "BILREKORD!" }, { "pt", "RECORDE DO CARRO!" }, { "pl", "REKORD SAMOCHODU!" },
                { "sk", "REKORD AUTA!" }
            },
            ["record_personal"] = new() {
                { "fr", "RECORD PERSO!" }, { "en", "PERSONAL BEST!" }, { "es", "¡RÉCORD PERSONAL!" },
                { "it", "RECORD PERSONALE!" }, { "de", "PERSÖNLICHER REKORD!" }, { "nl", "PERSOONLIJK RECORD!" },
                { "da", "PERSONLIG REKORD!" }, { "pt", "RECORDE PESSOAL!" }, { "pl", "REKORD OSOBISTY!" },
                { "sk", "OSOBNÝ REKORD!" }
            },
            ["waiting_data"] = new() {
                { "fr", "Constat: En attente de données..." }, { "en", "Status: Waiting for data..." },
                { "es", "Estado: Esperando datos..." }, { "it", "Stato: In attesa di dati..." },
                { "de", "Status: Warten auf Daten..." }, { "nl", "Status: Wachten op gegevens..." },
                { "da", "Status: Venter på data..." }, { "pt", "Estado: A aguardar dados..." },
                { "pl", "Status: Oczekiwanie na dane..." }, { "sk", "Stav: Čakanie na dáta..." }
            },
            ["waiting_first_lap"] = new() {
                { "fr", "Constat: En attente du premier tour valide..." }, { "en", "Status: Waiting for first valid lap..." },
                { "es", "Estado: Esperando primera vuelta válida..." }, { "it", "Stato: In attesa del primo giro valido..." },
                { "de", "Status: Warten auf erste gültige Runde..." }, { "nl", "Status: Wachten op eerste geldige ronde..." },
                { "da", "Status: Venter på første gyldige omgang..." }, { "pt", "Estado: A aguardar a primeira volta válida..." },
                { "pl", "Status: Oczekiwanie na pierwsze ważne okrążenie..." }, { "sk", "Stav: Čakanie na prvé platné kolo..." }
            },
            ["limiting_sector"] = new() {
                { "fr", "Secteur limitant: S{0}" }, { "en", "Limiting sector: S{0}" }, { "es", "Sector limitante: S{0}" },
                { "it", "Settore limitante: S{0}" }, { "de", "Limitierender Sektor: S{0}" }, { "nl", "Beperkende sector: S{0}" },
                { "da", "Begrænsende sektor: S{0}" }, { "pt", "Sector limitante: S{0}" }, { "pl", "Sektor ograniczający: S{0}" },
                { "sk", "Obmedzujúci sektor: S{0}" }
            },
            ["browse"] = new() {
                { "fr", "Parcourir" }, { "en", "Browse" }, { "es", "Examinar" },
                { "it", "Sfoglia" }, { "de", "Durchsuchen" }, { "nl", "Bladeren" },
                { "da", "Gennemse" }, { "pt", "Procurar" }, { "pl", "Przeglądaj" },
                { "sk", "Prehľadávať" }
            },
            ["lmu_path"] = new() {
                { "fr", "Chemin LMU" }, { "en", "LMU Path" }, { "es", "Ruta LMU" },
                { "it", "Percorso LMU" }, { "de", "LMU Pfad" }, { "nl", "LMU Pad" },
                { "da", "LMU Sti" }, { "pt", "Caminho LMU" }, { "pl", "Ścieżka LMU" },
                { "sk", "Cesta LMU" }
            },
            ["path_config"] = new() {
                { "fr", "Configuration Chemin LMU" }, { "en", "LMU Path Configuration" }, { "es", "Configuración Ruta LMU" },
                { "it", "Configurazione Percorso LMU" }, { "de", "LMU Pfad Konfiguration" }, { "nl", "LMU Pad Configuratie" },
                { "da", "LMU Sti Konfiguration" }, { "pt", "Configuração do Caminho LMU" }, { "pl", "Konfiguracja Ścieżki LMU" },
                { "sk", "Konfigurácia Cesty LMU" }
            },
            ["auto_start_label"] = new() {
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
            },
            ["auto_start_waiting"] = new() {
                { "fr", "En attente de LMU..." }, { "en", "Waiting for LMU..." },
                { "es", "Esperando LMU..." }, { "it", "In attesa di LMU..." },
                { "de", "Warten auf LMU..." }, { "nl", "Wachten op LMU..." },
                { "da", "Venter på LMU..." }, { "pt", "A aguardar LMU..." },
                { "pl", "Oczekiwanie na LMU..." }, { "sk", "Čakanie na LMU..." }
            },
            ["sound_volume_label"] = new() {
                { "fr", "Volume des bips" }, { "en", "Beep volume" }, { "es", "Volumen de pitidos" },
                { "it", "Volume dei bip" }, { "de", "Piepton-Lautstärke" }, { "nl", "Piepvolume" },
                { "da", "Biplydstyrke" }, { "pt", "Volume dos sinais" }, { "pl", "Głośność sygnału" },
                { "sk", "Hlasitosť pípnutia" }
            },
            ["tray_open"] = new() {
                { "fr", "Ouvrir le connecteur" }, { "en", "Open connector" }, { "es", "Abrir conector" },
                { "it", "Apri connettore" }, { "de", "Connector öffnen" }, { "nl", "Connector openen" },
                { "da", "Åbn connector" }, { "pt", "Abrir conector" }, { "pl", "Otwórz łącznik" },
                { "sk", "Otvoriť konektor" }
            },
            ["tray_quit"] = new() {
                { "fr", "Quitter" }, { "en", "Quit" }, { "es", "Salir" },
                { "it", "Esci" }, { "de", "Beenden" }, { "nl", "Afsluiten" },
                { "da", "Afslut" }, { "pt", "Sair" }, { "pl", "Wyjdź" },
                { "sk", "Ukončiť" }
            },
            ["tray_recording_active"] = new() {
                { "fr", "Enregistrement actif ! Vos tours seront sauvegardés automatiquement." }, { "en", "Recording active! Your laps will be saved automatically." },
                { "es", "¡Grabación activa! Tus vueltas se guardarán automáticamente." }, { "it", "Registrazione attiva! I tuoi giri verranno salvati automaticamente." },
                { "de", "Aufnahme aktiv! Ihre Runden werden automatisch gespeichert." }, { "nl", "Opname actief! Uw rondes worden automatisch opgeslagen." },
                { "da", "Optagelse aktiv! Dine omgange gemmes automatisk." }, { "pt", "Gravação ativa! As suas voltas serão guardadas automaticamente." },
                { "pl", "Nagrywanie aktywne! Twoje okrążenia zostaną zapisane automatycznie." }, { "sk", "Nahrávanie aktívne! Vaše kolá budú uložené automaticky." }
            },
            ["tray_problem_detected"] = new() {
                { "fr", "Problème détecté - Vérifiez le connecteur" }, { "en", "Problem detected - Check the connector" },
                { "es", "Problema detectado - Comprueba el conector" }, { "it", "Problema rilevato - Controlla il connettore" },
                { "de", "Problem erkannt - Überprüfen Sie den Connector" }, { "nl", "Probleem gedetecteerd - Controleer de connector" },
                { "da", "Problem registreret - Kontrollér connectoren" }, { "pt", "Problema detetado - Verifique o conector" },
                { "pl", "Wykryto problem - Sprawdź łącznik" }, { "sk", "Zistený problém - Skontrolujte konektor" }
            },
            ["last_lap"] = new() {
                { "fr", "DERNIER CHRONO" }, { "en", "LAST LAP" }, { "es", "ÚLTIMA VUELTA" },
                { "it", "ULTIMO GIRO" }, { "de", "LETZTE RUNDE" }, { "nl", "LAATSTE RONDE" },
                { "da", "SIDSTE OMGANG" }, { "pt", "ÚLTIMA VOLTA" }, { "pl", "OSTATNIE OKRĄŻENIE" },
                { "sk", "POSLEDNÉ KOLO" }
            },
            ["session_best"] = new() {
                { "fr", "BEST SEANCE" }, { "en", "SESSION BEST" }, { "es", "MEJOR SESIÓN" },
                { "it", "MIGLIOR SESSIONE" }, { "de", "SESSIONS BEST" }, { "nl", "SESSIE BEST" },
                { "da", "SESSIONS BEDSTE" }, { "pt", "MELHOR DA SESSÃO" }, { "pl", "NAJLEPSZY SESJI" },
                { "sk", "NAJLEPŠÍ RELÁCIE" }
            },
            ["category_record"] = new() {
                { "fr", "REC. CAT" }, { "en", "CAT. REC" }, { "es", "REC. CAT" },
                { "it", "REC. CAT" }, { "de", "KAT. REK" }, { "nl", "CAT. REC" },
                { "da", "KAT. REK" }, { "pt", "REC. CAT" }, { "pl", "REK. KAT" },
                { "sk", "REK. KAT" }
            },
            ["personal_best_label"] = new() {
                { "fr", "PERSONNEL" }, { "en", "PERSONAL" }, { "es", "PERSONAL" },
                { "it", "PERSONALE" }, { "de", "PERSÖNLICH" }, { "nl", "PERSOONLIJK" },
                { "da", "PERSONLIG" }, { "pt", "PESSOAL" }, { "pl", "OSOBISTY" },
                { "sk", "OSOBNÝ" }
            },
            ["leaderboard_title"] = new() {
                { "fr", "CLASSEMENT" }, { "en", "LEADERBOARD" }, { "es", "CLASIFICACIÓN" },
                { "it", "CLASSIFICA" }, { "de", "RANGLISTE" }, { "nl", "RANGLIJST" },
                { "da", "RANGLISTE" }, { "pt", "CLASSIFICAÇÃO" }, { "pl", "RANKING" },
                { "sk", "REBRÍČEK" }
            },
            ["career_title"] = new() {
                { "fr", "CARRIÈRE" }, { "en", "CAREER" }, { "es", "CARRERA" },
                { "it", "CARRIERA" }, { "de", "KARRIERE" }, { "nl", "CARRIÈRE" },
                { "da", "KARRIERE" }, { "pt", "CARREIRA" }, { "pl", "KARIERA" },
                { "sk", "KARIÉRA" }
            },
            ["official"] = new() {
                { "fr", "Officiel" }, { "en", "Official" }, { "es", "Oficial" },
                { "it", "Ufficiale" }, { "de", "Offiziell" }, { "nl", "Officieel" },
                { "da", "Officiel" }, { "pt", "Oficial" }, { "pl", "Oficjalny" },
                { "sk", "Oficiálny" }
            },
            ["unofficial"] = new() {
                { "fr", "Non-officiel" }, { "en", "Unofficial" }, { "es", "No oficial" },
                { "it", "Non ufficiale" }, { "de", "Inoffiziell" }, { "nl", "Niet-officieel" },
                { "da", "Uofficiel" }, { "pt", "Não oficial" }, { "pl", "Nieoficjalny" },
                { "sk", "Neoficiálny" }
            },
            ["no_times_recorded"] = new() {
                { "fr", "Aucun chrono enregistré" }, { "en", "No lap times recorded" }, { "es", "Sin tiempos registrados" },
                { "it", "Nessun tempo registrato" }, { "de", "Keine Zeiten aufgezeichnet" }, { "nl", "Geen rondetijden geregistreerd" },
                { "da", "Ingen omgangstider registreret" }, { "pt", "Sem tempos registados" }, { "pl", "Brak zarejestrowanych czasów" },
                { "sk", "Žiadne zaznamenané časy" }
            },
            ["test_beeps"] = new() {
                { "fr", "TEST BIPS" }, { "en", "TEST BEEPS" }, { "es", "TEST PITIDOS" },
                { "it", "TEST BIP" }, { "de", "TEST PIEPTÖNE" }, { "nl", "TEST PIEPTONEN" },
                { "da", "TEST BIPLYD" }, { "pt", "TESTAR SINAIS" }, { "pl", "TEST SYGNAŁÓW" },
                { "sk", "TEST PÍPNUTÍ" }
            },
            ["error"] = new() {
                { "fr", "Erreur" }, { "en", "Error" }, { "es", "Error" },
                { "it", "Errore" }, { "de", "Fehler" }, { "nl", "Fout" },
                { "da", "Fejl" }, { "pt", "Erro" }, { "pl", "Błąd" },
                { "sk", "Chyba" }
            },
            ["error_login_empty"] = new() {
                { "fr", "Veuillez entrer votre nom de pilote et mot de passe." }, { "en", "Please enter your driver name and password." },
                { "es", "Por favor, introduzca su nombre de piloto y contraseña." }, { "it", "Inserisci il nome del pilota e la password." },
                { "de", "Bitte geben Sie Ihren Fahrernamen und Ihr Passwort ein." }, { "nl", "Voer uw coureursnaam en wachtwoord in." },
                { "da", "Indtast venligst dit kørernavn og din adgangskode." }, { "pt", "Introduza o seu nome de piloto e palavra-passe." },
                { "pl", "Wprowadź nazwę kierowcy i hasło." }, { "sk", "Zadajte meno jazdca a heslo." }
            },
            ["error_connection"] = new() {
                { "fr", "Erreur de connexion: {0}" }, { "en", "Connection error: {0}" }, { "es", "Error de conexión: {0}" },
                { "it", "Errore di connessione: {0}" }, { "de", "Verbindungsfehler: {0}" }, { "nl", "Verbindingsfout: {0}" },
                { "da", "Forbindelsesfejl: {0}" }, { "pt", "Erro de conexão: {0}" }, { "pl", "Błąd połączenia: {0}" },
                { "sk", "Chyba pripojenia: {0}" }
            },
            ["error_launch"] = new() {
                { "fr", "Erreur au lancement: {0}" }, { "en", "Launch error: {0}" }, { "es", "Error al iniciar: {0}" },
                { "it", "Errore all'avvio: {0}" }, { "de", "Startfehler: {0}" }, { "nl", "Startfout: {0}" },
                { "da", "Startfejl: {0}" }, { "pt", "Erro ao iniciar: {0}" }, { "pl", "Błąd uruchomienia: {0}" },
                { "sk", "Chyba spustenia: {0}" }
            },
            ["error_lmu_not_found"] = new() {
                { "fr", "Le Mans Ultimate non trouvé. Vérifiez l'installation." }, { "en", "Le Mans Ultimate not found. Check installation." },
                { "es", "Le Mans Ultimate no encontrado. Verifique la instalación." }, { "it", "Le Mans Ultimate non trovato. Verifica l'installazione." },
                { "de", "Le Mans Ultimate nicht gefunden. Installation überprüfen." }, { "nl", "Le Mans Ultimate niet gevonden. Controleer de installatie." },
                { "da", "Le Mans Ultimate ikke fundet. Kontrollér installationen." }, { "pt", "Le Mans Ultimate não encontrado. Verifique a instalação." },
                { "pl", "Le Mans Ultimate nie znaleziono. Sprawdź instalację." }, { "sk", "Le Mans Ultimate nenájdené. Skontrolujte inštaláciu." }
            },
            ["error_select_valid_folder"] = new() {
                { "fr", "Veuillez sélectionner un dossier valide." }, { "en", "Please select a valid folder." },
                { "es", "Seleccione una carpeta válida." }, { "it", "Seleziona una cartella valida." },
                { "de", "Bitte wählen Sie einen gültigen Ordner." }, { "nl", "Selecteer een geldige map." },
                { "da", "Vælg venligst en gyldig mappe." }, { "pt", "Selecione uma pasta válida." },
                { "pl", "Wybierz prawidłowy folder." }, { "sk", "Vyberte platný priečinok." }
            },
            // === Mise à jour obligatoire ===
            ["mandatory_update_title"] = new() {
                { "fr", "DORROVIK Leaderboard - Mise à jour obligatoire" }, { "en", "DORROVIK Leaderboard - Mandatory update" },
                { "es", "DORROVIK Leaderboard - Actualización obligatoria" }, { "it", "DORROVIK Leaderboard - Aggiornamento obbligatorio" },
                { "de", "DORROVIK Leaderboard - Pflichtupdate" }, { "nl", "DORROVIK Leaderboard - Verplichte update" },
                { "da", "DORROVIK Leaderboard - Obligatorisk opdatering" }, { "pt", "DORROVIK Leaderboard - Atualização obrigatória" },
                { "pl", "DORROVIK Leaderboard - Obowiązkowa aktualizacja" }, { "sk", "DORROVIK Leaderboard - Povinná aktualizácia" }
            },
            ["mandatory_update_msg"] = new() {
                { "fr", "⚠️ VERSION OBSOLÈTE\n\nVotre version du connecteur ({0}) n'est plus supportée.\n\nVersion minimale requise : {1}\nDernière version disponible : {2}\n\nLe connecteur va maintenant se fermer.\nVeuillez télécharger la dernière version depuis DorleRio.example" },
                { "en", "⚠️ OBSOLETE VERSION\n\nYour connector version ({0}) is no longer supported.\n\nMinimum required version: {1}\nLatest available version: {2}\n\nThe connector will now close.\nPlease download the latest version from DorleRio.example" },
                { "es", "⚠️ VERSIÓN OBSOLETA\n\nSu versión del conector ({0}) ya no es compatible.\n\nVersión mínima requerida: {1}\nÚltima versión disponible: {2}\n\nEl conector se cerrará ahora.\nDescargue la última versión desde DorleRio.example" },
                { "it", "⚠️ VERSIONE OBSOLETA\n\nLa versione del connettore ({0}) non è più supportata.\n\nVersione minima richiesta: {1}\nUltima versione disponibile: {2}\n\nIl connettore si chiuderà.\nScarica l'ultima versione da DorleRio.example" },
                { "de", "⚠️ VERALTETE VERSION\n\nIhre Connector-Version ({0}) wird nicht mehr unterstützt.\n\nMindestversion erforderlich: {1}\nNeueste verfügbare Version: {2}\n\nDer Connector wird jetzt geschlossen.\nBitte laden Sie die neueste Version von DorleRio.example herunter" },
                { "nl", "⚠️ VEROUDERDE VERSIE\n\nUw connector versie ({0}) wordt niet meer ondersteund.\n\nMinimaal vereiste versie: {1}\nLaatste beschikbare versie: {2}\n\nDe connector wordt nu gesloten.\nDownload de nieuwste versie van DorleRio.example" },
                { "da", "⚠️ FORÆLDET VERSION\n\nDin connector version ({0}) understøttes ikke længere.\n\nMinimum påkrævet version: {1}\nSeneste tilgængelige version: {2}\n\nConnectoren lukker nu.\nDownload den seneste version fra DorleRio.example" },
                { "pt", "⚠️ VERSÃO OBSOLETA\n\nA sua versão do conector ({0}) já não é suportada.\n\nVersão mínima necessária: {1}\nÚltima versão disponível: {2}\n\nO conector vai fechar agora.\nTransfira a versão mais recente em DorleRio.example" },
                { "pl", "⚠️ PRZESTARZAŁA WERSJA\n\nTwoja wersja łącznika ({0}) nie jest już obsługiwana.\n\nMinimalna wymagana wersja: {1}\nNajnowsza dostępna wersja: {2}\n\nŁącznik zostanie zamknięty.\nPobierz najnowszą wersję z DorleRio.example" },
                { "sk", "⚠️ ZASTARANÁ VERZIA\n\nVaša verzia konektora ({0}) už nie je podporovaná.\n\nMinimálna požadovaná verzia: {1}\nNajnovšia dostupná verzia: {2}\n\nKonektor sa teraz zatvorí.\nStiahnite najnovšiu verziu z DorleRio.example" }
            },
            // === Plugin Configuration ===
            ["plugin_config_title"] = new() {
                { "fr", "Configuration Plugin LMU" }, { "en", "LMU Plugin Configuration" }, { "es", "Configuración Plugin LMU" },
                { "it", "Configurazione Plugin LMU" }, { "de", "LMU Plugin Konfiguration" }, { "nl", "LMU Plugin Configuratie" },
                { "da", "LMU Plugin Konfiguration" }, { "pt", "Configuração do Plugin LMU" }, { "pl", "Konfiguracja Pluginu LMU" },
                { "sk", "Konfigurácia Pluginu LMU" }
            },
            ["plugin_config_required"] = new() {
                { "fr", "Configuration requise" }, { "en", "Configuration required" }, { "es", "Configuración requerida" },
                { "it", "Configurazione necessaria" }, { "de", "Konfiguration erforderlich" }, { "nl", "Configuratie vereist" },
                { "da", "Konfiguration påkrævet" }, { "pt", "Configuração necessária" }, { "pl", "Wymagana konfiguracja" },
                { "sk", "Vyžadovaná konfigurácia" }
            },
            ["plugin_lmu_path_label"] = new() {
                { "fr", "Chemin Le Mans Ultimate :" }, { "en", "Le Mans Ultimate path:" }, { "es", "Ruta Le Mans Ultimate:" },
                { "it", "Percorso Le Mans Ultimate:" }, { "de", "Le Mans Ultimate Pfad:" }, { "nl", "Le Mans Ultimate pad:" },
                { "da", "Le Mans Ultimate sti:" }, { "pt", "Caminho Le Mans Ultimate:" }, { "pl", "Ścieżka Le Mans Ultimate:" },
                { "sk", "Cesta Le Mans Ultimate:" }
            },
            ["plugin_install_button"] = new() {
                { "fr", "Installer le plugin" }, { "en", "Install plugin" }, { "es", "Instalar plugin" },
                { "it", "Installa plugin" }, { "de", "Plugin installieren" }, { "nl", "Plugin installeren" },
                { "da", "Installér plugin" }, { "pt", "Instalar plugin" }, { "pl", "Zainstaluj plugin" },
                { "sk", "Inštalovať plugin" }
            },
            ["plugin_success"] = new() {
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
            },
            ["plugin_success_title"] = new() {
                { "fr", "Configuration réussie" }, { "en", "Configuration successful" }, { "es", "Configuración exitosa" },
                { "it", "Configurazione riuscita" }, { "de", "Konfiguration erfolgreich" }, { "nl", "Configuratie geslaagd" },
                { "da", "Konfiguration gennemført" }, { "pt", "Configuração bem-sucedida" }, { "pl", "Konfiguracja pomyślna" },
                { "sk", "Konfigurácia úspešná" }
            },
            ["plugin_error_install"] = new() {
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
            },
            ["plugin_error_install_title"] = new() {
                { "fr", "Erreur d'installation" }, { "en", "Installation error" }, { "es", "Error de instalación" },
                { "it", "Errore di installazione" }, { "de", "Installationsfehler" }, { "nl", "Installatiefout" },
                { "da", "Installationsfejl" }, { "pt", "Erro de instalação" }, { "pl", "Błąd instalacji" },
                { "sk", "Chyba inštalácie" }
            },
            // === Auto-Start ===
            ["auto_start_searching"] = new() {
                { "fr", "Démarrage automatique..." }, { "en", "Auto-starting..." }, { "es", "Inicio automático..." },
                { "it", "Avvio automatico..." }, { "de", "Automatischer Start..." }, { "nl", "Automatisch starten..." },
                { "da", "Automatisk start..." }, { "pt", "Início automático..." }, { "pl", "Automatyczne uruchamianie..." },
                { "sk", "Automatický štart..." }
            },
            ["searching_lmu"] = new() {
                { "fr", "Recherche de LMU..." }, { "en", "Searching for LMU..." }, { "es", "Buscando LMU..." },
                { "it", "Ricerca di LMU..." }, { "de", "LMU wird gesucht..." }, { "nl", "LMU zoeken..." },
                { "da", "Søger efter LMU..." }, { "pt", "A procurar LMU..." }, { "pl", "Szukanie LMU..." },
                { "sk", "Hľadanie LMU..." }
            },
            ["waiting_generic"] = new() {
                { "fr", "En attente..." }, { "en", "Waiting..." }, { "es", "Esperando..." },
                { "it", "In attesa..." }, { "de", "Warten..." }, { "nl", "Wachten..." },
                { "da", "Venter..." }, { "pt", "A aguardar..." }, { "pl", "Oczekiwanie..." },
                { "sk", "Čakanie..." }
            },
            ["lmu_not_found_install"] = new() {
                { "fr", "LMU non trouvé - installez LMU puis relancez" }, { "en", "LMU not found - install LMU then restart" },
                { "es", "LMU no encontrado - instale LMU y reinicie" }, { "it", "LMU non trovato - installa LMU poi riavvia" },
                { "de", "LMU nicht gefunden - installieren Sie LMU und starten Sie neu" }, { "nl", "LMU niet gevonden - installeer LMU en herstart" },
                { "da", "LMU ikke fundet - installér LMU og genstart" }, { "pt", "LMU não encontrado - instale o LMU e reinicie" },
                { "pl", "LMU nie znaleziono - zainstaluj LMU i uruchom ponownie" }, { "sk", "LMU nenájdené - nainštalujte LMU a reštartujte" }
            },
            ["plugin_not_configured"] = new() {
                { "fr", "Plugin non configuré - corrigez puis relancez" }, { "en", "Plugin not configured - fix and restart" },
                { "es", "Plugin no configurado - corrija y reinicie" }, { "it", "Plugin non configurato - correggi e riavvia" },
                { "de", "Plugin nicht konfiguriert - beheben und neu starten" }, { "nl", "Plugin niet geconfigureerd - corrigeer en herstart" },
                { "da", "Plugin ikke konfigureret - ret og genstart" }, { "pt", "Plugin não configurado - corrija e reinicie" },
                { "pl", "Plugin nieskonfigurowany - popraw i uruchom ponownie" }, { "sk", "Plugin nie je nakonfigurovaný - opravte a reštartujte" }
            },
            ["lap_recorded"] = new() {
                { "fr", "Tour enregistré! {0}" }, { "en", "Lap recorded! {0}" }, { "es", "¡Vuelta registrada! {0}" },
                { "it", "Giro registrato! {0}" }, { "de", "Runde aufgezeichnet! {0}" }, { "nl", "Ronde geregistreerd! {0}" },
                { "da", "Omgang registreret! {0}" }, { "pt", "Volta registada! {0}" }, { "pl", "Okrążenie zarejestrowane! {0}" },
                { "sk", "Kolo zaznamenané! {0}" }
            },
            ["laps_recorded_count"] = new() {
                { "fr", "Tours enregistrés: {0}" }, { "en", "Laps recorded: {0}" }, { "es", "Vueltas registradas: {0}" },
                { "it", "Giri registrati: {0}" }, { "de", "Aufgezeichnete Runden: {0}" }, { "nl", "Geregistreerde rondes: {0}" },
                { "da", "Registrerede omgange: {0}" }, { "pt", "Voltas registadas: {0}" }, { "pl", "Zarejestrowane okrążenia: {0}" },
                { "sk", "Zaznamenané kolá: {0}" }
            },
            ["waiting_track_access"] = new() {
                { "fr", "En attente d'accès au circuit..." }, { "en", "Waiting for track access..." }, { "es", "Esperando acceso al circuito..." },
                { "it", "In attesa di accesso al circuito..." }, { "de", "Warten auf Streckenzugang..." }, { "nl", "Wachten op toegang tot het circuit..." },
                { "da", "Venter på adgang til banen..." }, { "pt", "A aguardar acesso ao circuito..." }, { "pl", "Oczekiwanie na dostęp do toru..." },
                { "sk", "Čakanie na prístup na okruh..." }
            },
            ["plugin_repaired"] = new() {
                { "fr", "Plugin réparé" }, { "en", "Plugin repaired" }, { "es", "Plugin reparado" },
                { "it", "Plugin riparato" }, { "de", "Plugin repariert" }, { "nl", "Plugin hersteld" },
                { "da", "Plugin repareret" }, { "pt", "Plugin reparado" }, { "pl", "Plugin naprawiony" },
                { "sk", "Plugin opravený" }
            },
            ["plugin_repaired_restart"] = new() {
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
            },
            ["plugin_not_active"] = new() {
                { "fr", "Plugin non actif" }, { "en", "Plugin not active" }, { "es", "Plugin no activo" },
                { "it", "Plugin non attivo" }, { "de", "Plugin nicht aktiv" }, { "nl", "Plugin niet actief" },
                { "da", "Plugin ikke aktiv" }, { "pt", "Plugin não ativo" }, { "pl", "Plugin nieaktywny" },
                { "sk", "Plugin neaktívny" }
            },
            ["plugin_installed_restart_lmu"] = new() {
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
            },
            ["plugin_not_loaded"] = new() {
                { "fr", "Plugin non chargé" }, { "en", "Plugin not loaded" }, { "es", "Plugin no cargado" },
                { "it", "Plugin non caricato" }, { "de", "Plugin nicht geladen" }, { "nl", "Plugin niet geladen" },
                { "da", "Plugin ikke indlæst" }, { "pt", "Plugin não carregado" }, { "pl", "Plugin niezaładowany" },
                { "sk", "Plugin nenačítaný" }
            },
            ["plugin_lmu_path_not_found"] = new() {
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
            },
            ["plugin_lmu_inactive"] = new() {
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
            },
            ["auto_connect"] = new() {
                { "fr", "Auto-connexion..." }, { "en", "Auto-connecting..." }, { "es", "Auto-conexión..." },
                { "it", "Connessione automatica..." }, { "de", "Auto-Verbindung..." }, { "nl", "Automatisch verbinden..." },
                { "da", "Auto-forbindelse..." }, { "pt", "Auto-conexão..." }, { "pl", "Automatyczne łączenie..." },
                { "sk", "Automatické pripojenie..." }
            },
            ["lmu_detected_auto_start"] = new() {
                { "fr", "LMU détecté - Démarrage automatique" }, { "en", "LMU detected - Auto-starting" }, { "es", "LMU detectado - Inicio automático" },
                { "it", "LMU rilevato - Avvio automatico" }, { "de", "LMU erkannt - Automatischer Start" }, { "nl", "LMU gedetecteerd - Automatisch starten" },
                { "da", "LMU registreret - Automatisk start" }, { "pt", "LMU detetado - Início automático" }, { "pl", "LMU wykryte - Automatyczne uruchomienie" },
                { "sk", "LMU zistené - Automatický štart" }
            },
            ["already_running"] = new() {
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
            },
            // === Diagnostic / Overlay helpers ===
            ["leaderboard_label"] = new() {
                { "fr", "CLASSEMENT" }, { "en", "LEADERBOARD" }, { "es", "CLASIFICACIÓN" },
                { "it", "CLASSIFICA" }, { "de", "RANGLISTE" }, { "nl", "RANGLIJST" },
                { "da", "RANGLISTE" }, { "pt", "CLASSIFICAÇÃO" }, { "pl", "RANKING" },
                { "sk", "REBRÍČEK" }
            },
            ["ref_mode"] = new() {
                { "fr", "Réf: {0}" }, { "en", "Ref: {0}" }, { "es", "Ref: {0}" },
                { "it", "Rif: {0}" }, { "de", "Ref: {0}" }, { "nl", "Ref: {0}" },
                { "da", "Ref: {0}" }, { "pt", "Ref: {0}" }, { "pl", "Ref: {0}" },
                { "sk", "Ref: {0}" }
            },
            ["diag_limiting_sector"] = new() {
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
            },
            ["diag_lap_analyzed"] = new() {
                { "fr", "Constat: Tour analysé avec succès" }, { "en", "Analysis: Lap analyzed successfully" }, { "es", "Análisis: Vuelta analizada con éxito" },
                { "it", "Analisi: Giro analizzato con successo" }, { "de", "Analyse: Runde erfolgreich analysiert" }, { "nl", "Analyse: Ronde succesvol geanalyseerd" },
                { "da", "Analyse: Omgang analyseret med succes" }, { "pt", "Análise: Volta analisada com sucesso" }, { "pl", "Analiza: Okrążenie przeanalizowane pomyślnie" },
                { "sk", "Analýza: Kolo úspešne analyzované" }
            },
            // === MainWindow additional strings ===
            ["sign_in_subtitle"] = new() {
                { "fr", "Connectez-vous avec vos identifiants pilote" }, { "en", "Sign in with your pilot credentials" },
                { "es", "Inicia sesión con tus credenciales de piloto" }, { "it", "Accedi con le tue credenziali pilota" },
                { "de", "Melden Sie sich mit Ihren Fahrerdaten an" }, { "nl", "Log in met je rijderscredentials" },
                { "pt", "Inicie sessão com as suas credenciais de piloto" }, { "pl", "Zaloguj się przy użyciu danych kierowcy" },
                { "sk", "Prihláste sa pomocou prihlasovacích údajov jazdca" }, { "da", "Log ind med dine kørerlegitimationsoplysninger" }
            },
            ["language_section"] = new() {
                { "fr", "LANGUE / LANGUAGE" }, { "en", "LANGUAGE" }, { "es", "IDIOMA" }, { "it", "LINGUA" },
                { "de", "SPRACHE" }, { "nl", "TAAL" }, { "pt", "IDIOMA" }, { "pl", "JĘZYK" }, { "sk", "JAZYK" }, { "da", "SPROG" }
            },
            ["version_check"] = new() {
                { "fr", "Vérification de version…" }, { "en", "Version check…" }, { "es", "Comprobando versión…" },
                { "it", "Controllo versione…" }, { "de", "Versionsprüfung…" }, { "nl", "Versiecontrole…" },
                { "pt", "A verificar versão…" }, { "pl", "Sprawdzanie wersji…" }, { "sk", "Kontrola verzie…" }, { "da", "Versionskontrol…" }
            },
            ["version_unsupported"] = new() {
                { "fr", "Cette version n'est plus supportée. Téléchargez la nouvelle version pour continuer." },
                { "en", "This version is no longer supported. Download the new version to continue." }
            },
            ["language_active"] = new() {
                { "fr", "Langue active : {0} — redémarrez le connecteur pour appliquer." },
                { "en", "Active language: {0} — restart the connector to apply." }
            },
            ["connected_as"] = new() {
                { "fr", "Connecté en tant que" }, { "en", "Connected as" }, { "es", "Conectado como" }, { "it", "Connesso come" },
                { "de", "Angemeldet als" }, { "nl", "Verbonden als" }, { "pt", "Conectado como" }, { "pl", "Zalogowany jako" },
                { "sk", "Pripojený ako" }, { "da", "Tilsluttet som" }
            },
            ["section_circuit"] = new() { { "fr", "CIRCUIT" }, { "en", "TRACK" }, { "es", "CIRCUITO" }, { "it", "CIRCUITO" }, { "de", "STRECKE" }, { "nl", "CIRCUIT" }, { "pt", "PISTA" }, { "pl", "TOR" }, { "sk", "OKRUH" }, { "da", "BANE" } },
            ["section_car"] = new() { { "fr", "VOITURE" }, { "en", "CAR" }, { "es", "COCHE" }, { "it", "AUTO" }, { "de", "AUTO" }, { "nl", "AUTO" }, { "pt", "CARRO" }, { "pl", "SAMOCHÓD" }, { "sk", "AUTO" }, { "da", "BIL" } },
            ["section_last_lap"] = new() { { "fr", "DERNIER TOUR" }, { "en", "LAST LAP" }, { "es", "ÚLTIMA VUELTA" }, { "it", "ULTIMO GIRO" }, { "de", "LETZTE RUNDE" }, { "nl", "LAATSTE RONDE" }, { "pt", "ÚLTIMA VOLTA" }, { "pl", "OSTATNIE OKRĄŻENIE" }, { "sk", "POSLEDNÉ KOLO" }, { "da", "SIDSTE OMGANG" } },
            ["section_position_overlays"] = new() { { "fr", "POSITIONNER LES OVERLAYS" }, { "en", "POSITION OVERLAYS" }, { "es", "POSICIONAR OVERLAYS" }, { "it", "POSIZIONA OVERLAY" }, { "de", "OVERLAYS POSITIONIEREN" }, { "nl", "OVERLAYS POSITIONEREN" }, { "pt", "POSICIONAR OVERLAYS" }, { "pl", "POZYCJONUJ NAKŁADKI" }, { "sk", "POLOHA OVERLAYOV" }, { "da", "POSITIONÉR OVERLAYS" } },
            ["section_streamer_overlays"] = new() { { "fr", "OVERLAYS STREAMER" }, { "en", "STREAMER OVERLAYS" }, { "es", "OVERLAYS STREAMER" }, { "it", "OVERLAY STREAMER" }, { "de", "STREAMER-OVERLAYS" }, { "nl", "STREAMER OVERLAYS" }, { "pt", "OVERLAYS STREAMER" }, { "pl", "NAKŁADKI STREAMER" }, { "sk", "STREAMER OVERLAYY" }, { "da", "STREAMER OVERLAYS" } },
            ["section_live_overlays"] = new() { { "fr", "OVERLAYS DIRECT" }, { "en", "LIVE OVERLAYS" }, { "es", "OVERLAYS EN VIVO" }, { "it", "OVERLAY LIVE" }, { "de", "LIVE-OVERLAYS" }, { "nl", "LIVE OVERLAYS" }, { "pt", "OVERLAYS AO VIVO" }, { "pl", "NAKŁADKI NA ŻYWO" }, { "sk", "ŽIVÉ OVERLAYY" }, { "da", "LIVE OVERLAYS" } },
            ["btn_pilot"] = new() { { "fr", "Pilote" }, { "en", "Pilot" }, { "es", "Piloto" }, { "it", "Pilota" }, { "de", "Fahrer" }, { "nl", "Coureur" }, { "pt", "Piloto" }, { "pl", "Kierowca" }, { "sk", "Jazdec" }, { "da", "Kører" } },
            ["btn_best_times"] = new() { { "fr", "Meilleurs temps" }, { "en", "Best times" }, { "es", "Mejores tiempos" }, { "it", "Migliori tempi" }, { "de", "Bestzeiten" }, { "nl", "Beste tijden" }, { "pt", "Melhores tempos" }, { "pl", "Najlepsze czasy" }, { "sk", "Najlepšie časy" }, { "da", "Bedste tider" } },
            ["btn_career"] = new() { { "fr", "Carrière" }, { "en", "Career" }, { "es", "Carrera" }, { "it", "Carriera" }, { "de", "Karriere" }, { "nl", "Carrière" }, { "pt", "Carreira" }, { "pl", "Kariera" }, { "sk", "Kariéra" }, { "da", "Karriere" } },
            ["btn_delta_cover"] = new() { { "fr", "Delta cover" }, { "en", "Delta cover" } },
            ["btn_connection"] = new() { { "fr", "Connexion" }, { "en", "Connection" }, { "es", "Conexión" }, { "it", "Connessione" }, { "de", "Verbindung" }, { "nl", "Verbinding" }, { "pt", "Conexão" }, { "pl", "Połączenie" }, { "sk", "Pripojenie" }, { "da", "Forbindelse" } },
            ["btn_race_control"] = new() { { "fr", "Direction de course" }, { "en", "Race control" }, { "es", "Dirección de carrera" }, { "it", "Direzione gara" }, { "de", "Rennleitung" }, { "nl", "Wedstrijdleiding" }, { "pt", "Direção de corrida" }, { "pl", "Kierownictwo wyścigu" }, { "sk", "Riadenie pretekov" }, { "da", "Løbskontrol" } },
            ["btn_race_radio"] = new() { { "fr", "Radio course" }, { "en", "Race radio" }, { "es", "Radio carrera" }, { "it", "Radio gara" }, { "de", "Rennfunk" }, { "nl", "Race radio" }, { "pt", "Rádio corrida" }, { "pl", "Radio wyścigu" }, { "sk", "Pretekové rádio" }, { "da", "Løbsradio" } },
            ["chk_position_overlays"] = new() { { "fr", "Positionner les overlays" }, { "en", "Position the overlays" }, { "es", "Posicionar los overlays" }, { "it", "Posiziona gli overlay" }, { "de", "Overlays positionieren" }, { "nl", "Overlays positioneren" }, { "pt", "Posicionar os overlays" }, { "pl", "Pozycjonuj nakładki" }, { "sk", "Polohovať overlayy" }, { "da", "Placér overlays" } },
            ["btn_test_overlays"] = new() { { "fr", "Tester les overlays" }, { "en", "Test overlays" }, { "es", "Probar overlays" }, { "it", "Prova overlay" }, { "de", "Overlays testen" }, { "nl", "Overlays testen" }, { "pt", "Testar overlays" }, { "pl", "Testuj nakładki" }, { "sk", "Otestovať overlayy" }, { "da", "Test overlays" } },
            ["btn_test_overlays_active"] = new() { { "fr", "Fermer le test ▣" }, { "en", "Close test ▣" }, { "es", "Cerrar test ▣" }, { "it", "Chiudi test ▣" }, { "de", "Test schließen ▣" }, { "nl", "Test sluiten ▣" }, { "pt", "Fechar teste ▣" }, { "pl", "Zamknij test ▣" }, { "sk", "Zavrieť test ▣" }, { "da", "Luk test ▣" } },
            ["btn_wheel_bind"] = new() { { "fr", "🎤 Configurer bouton volant TALK (Push-To-Talk Radio DC)" }, { "en", "🎤 Configure wheel TALK button (Push-To-Talk Radio)" }, { "es", "🎤 Configurar botón volante TALK (Push-To-Talk Radio)" }, { "it", "🎤 Configura pulsante volante TALK (Push-To-Talk Radio)" }, { "de", "🎤 Lenkrad-Taste TALK konfigurieren (Push-To-Talk)" }, { "nl", "🎤 Stuurtoets TALK configureren (Push-To-Talk)" }, { "pt", "🎤 Configurar botão volante TALK (Push-To-Talk)" }, { "pl", "🎤 Konfiguruj przycisk kierownicy TALK (Push-To-Talk)" }, { "sk", "🎤 Konfigurovať tlačidlo volantu TALK (Push-To-Talk)" }, { "da", "🎤 Konfigurer ratknap TALK (Push-To-Talk)" } },
            ["lbl_volume_race_control"] = new() { { "fr", "Direction · volume" }, { "en", "Race control · volume" } },
            ["lbl_volume_race_radio"] = new() { { "fr", "Radio · volume" }, { "en", "Race radio · volume" } },
            ["lbl_volume_beep"] = new() { { "fr", "Volume bips :" }, { "en", "Beep volume:" }, { "es", "Volumen pitidos:" }, { "it", "Volume bip:" }, { "de", "Pieptonlautstärke:" }, { "nl", "Pieptonen volume:" }, { "pt", "Volume bipes:" }, { "pl", "Głośność sygnałów:" }, { "sk", "Hlasitosť pípaní:" }, { "da", "Bip-lydstyrke:" } },
            ["btn_test_beep"] = new() { { "fr", "🔊 Tester" }, { "en", "🔊 Test" }, { "es", "🔊 Probar" }, { "it", "🔊 Prova" }, { "de", "🔊 Testen" }, { "nl", "🔊 Testen" }, { "pt", "🔊 Testar" }, { "pl", "🔊 Test" }, { "sk", "🔊 Test" }, { "da", "🔊 Test" } },
            ["chk_auto_start_windows_lmu"] = new() { { "fr", "Démarrer avec Windows et LMU" }, { "en", "Start with Windows and LMU" }, { "es", "Iniciar con Windows y LMU" }, { "it", "Avvia con Windows e LMU" }, { "de", "Mit Windows und LMU starten" }, { "nl", "Start met Windows en LMU" }, { "pt", "Iniciar com Windows e LMU" }, { "pl", "Uruchom z Windows i LMU" }, { "sk", "Spustiť s Windows a LMU" }, { "da", "Start med Windows og LMU" } },
            ["btn_launch_lmu"] = new() { { "fr", "Lancer LMU" }, { "en", "Launch LMU" }, { "es", "Iniciar LMU" }, { "it", "Avvia LMU" }, { "de", "LMU starten" }, { "nl", "Start LMU" }, { "pt", "Iniciar LMU" }, { "pl", "Uruchom LMU" }, { "sk", "Spustiť LMU" }, { "da", "Start LMU" } },
            ["btn_simulate_lap"] = new() { { "fr", "Simuler un tour" }, { "en", "Simulate lap" }, { "es", "Simular vuelta" }, { "it", "Simula giro" }, { "de", "Runde simulieren" }, { "nl", "Ronde simuleren" }, { "pt", "Simular volta" }, { "pl", "Symuluj okrążenie" }, { "sk", "Simulovať kolo" }, { "da", "Simulér omgang" } },
            ["btn_open_logs"] = new() { { "fr", "Ouvrir les logs" }, { "en", "Open logs" }, { "es", "Abrir registros" }, { "it", "Apri log" }, { "de", "Logs öffnen" }, { "nl", "Logs openen" }, { "pt", "Abrir registos" }, { "pl", "Otwórz logi" }, { "sk", "Otvoriť logy" }, { "da", "Åbn logs" } },
            ["btn_diagnostic"] = new() { { "fr", "Diagnostic" }, { "en", "Diagnostic" } },
            ["btn_log_out"] = new() { { "fr", "Déconnexion" }, { "en", "Log out" }, { "es", "Cerrar sesión" }, { "it", "Disconnetti" }, { "de", "Abmelden" }, { "nl", "Uitloggen" }, { "pt", "Sair" }, { "pl", "Wyloguj" }, { "sk", "Odhlásiť sa" }, { "da", "Log ud" } },
            ["status_waiting_lmu"] = new() { { "fr", "● En attente de Le Mans Ultimate…" }, { "en", "● Waiting for Le Mans Ultimate…" } },
            ["status_lmu_detected"] = new() { { "fr", "● Le Mans Ultimate détecté · en attente du joueur sur la piste" }, { "en", "● Le Mans Ultimate detected · waiting for player on track" } },
            ["status_connected_template"] = new() { { "fr", "● Connecté · {0} · {1} tour(s) envoyé(s) · {2} en file" }, { "en", "● Connected · {0} · {1} lap(s) sent · {2} queued" } },
            ["status_connected"] = new() { { "fr", "● Connecté" }, { "en", "● Connected" }, { "es", "● Conectado" }, { "it", "● Connesso" }, { "de", "● Verbunden" }, { "nl", "● Verbonden" }, { "pt", "● Conectado" }, { "pl", "● Połączony" }, { "sk", "● Pripojený" }, { "da", "● Forbundet" } },
            ["status_error_see_logs"] = new() { { "fr", "● Erreur — voir les logs" }, { "en", "● Error — see logs" } },
            ["diag_dialog_title"] = new() { { "fr", "Envoyer un diagnostic" }, { "en", "Send a diagnostic report" } },
            ["diag_dialog_prompt"] = new() { { "fr", "Décrivez le problème (LMU non détecté, overlay invisible, etc.) :" }, { "en", "Describe the issue (LMU not detected, overlay invisible, etc.):" } },
            ["diag_send"] = new() { { "fr", "Envoyer" }, { "en", "Send" } },
            ["diag_cancel"] = new() { { "fr", "Annuler" }, { "en", "Cancel" } },
            ["diag_sent_title"] = new() { { "fr", "Diagnostic envoyé" }, { "en", "Diagnostic sent" }, { "es", "Diagnóstico enviado" }, { "it", "Diagnostica inviata" }, { "de", "Diagnose gesendet" }, { "nl", "Diagnose verzonden" }, { "pt", "Diagnóstico enviado" }, { "pl", "Diagnostyka wysłana" }, { "sk", "Diagnostika odoslaná" }, { "da", "Diagnose sendt" } },
            ["diag_sent_body"] = new() { { "fr", "Diagnostic envoyé à Guardian." }, { "en", "Diagnostic sent to Guardian." }, { "es", "Diagnóstico enviado a Guardian." }, { "it", "Diagnostica inviata a Guardian." }, { "de", "Diagnose an Guardian gesendet." }, { "nl", "Diagnose verzonden naar Guardian." }, { "pt", "Diagnóstico enviado para Guardian." }, { "pl", "Diagnostyka wysłana do Guardian." }, { "sk", "Diagnostika odoslaná do Guardian." }, { "da", "Diagnose sendt til Guardian." } },
            ["diag_send_failed_title"] = new() { { "fr", "Échec de l'envoi" }, { "en", "Send failed" }, { "es", "Error al enviar" }, { "it", "Invio non riuscito" }, { "de", "Senden fehlgeschlagen" }, { "nl", "Verzenden mislukt" }, { "pt", "Falha no envio" }, { "pl", "Wysyłanie nie powiodło się" }, { "sk", "Odoslanie zlyhalo" }, { "da", "Afsendelse mislykkedes" } },
            // === VR overlays ===
            ["chk_vr_overlays_enabled"] = new() { { "fr", "Overlays VR (SteamVR)" }, { "en", "VR overlays (SteamVR)" }, { "es", "Overlays VR (SteamVR)" }, { "it", "Overlay VR (SteamVR)" }, { "de", "VR-Overlays (SteamVR)" }, { "nl", "VR-overlays (SteamVR)" }, { "pt", "Overlays VR (SteamVR)" }, { "pl", "Nakładki VR (SteamVR)" }, { "sk", "VR overlayy (SteamVR)" }, { "da", "VR overlays (SteamVR)" } },
            ["section_vr_adjust"] = new() { { "fr", "CASQUE VR — RÉGLAGE OVERLAYS" }, { "en", "VR HEADSET — OVERLAY ADJUSTMENT" }, { "es", "CASCO VR — AJUSTE OVERLAYS" }, { "it", "VISORE VR — REGOLAZIONE OVERLAY" }, { "de", "VR-HEADSET — OVERLAY-EINSTELLUNG" }, { "nl", "VR-HEADSET — OVERLAY AANPASSING" }, { "pt", "VR HEADSET — AJUSTE OVERLAYS" }, { "pl", "GOGLE VR — REGULACJA NAKŁADEK" }, { "sk", "VR HEADSET — ÚPRAVA OVERLAYY" }, { "da", "VR HEADSET — OVERLAY JUSTERING" } },
            ["vr_lbl_horizontal"] = new() { { "fr", "Horizontal" }, { "en", "Horizontal" }, { "es", "Horizontal" }, { "it", "Orizzontale" }, { "de", "Horizontal" }, { "nl", "Horizontaal" }, { "pt", "Horizontal" }, { "pl", "Poziomo" }, { "sk", "Vodorovne" }, { "da", "Vandret" } },
            ["vr_lbl_vertical"] = new() { { "fr", "Vertical" }, { "en", "Vertical" }, { "es", "Vertical" }, { "it", "Verticale" }, { "de", "Vertikal" }, { "nl", "Verticaal" }, { "pt", "Vertical" }, { "pl", "Pionowo" }, { "sk", "Zvisle" }, { "da", "Lodret" } },
            ["vr_lbl_depth"] = new() { { "fr", "Distance" }, { "en", "Depth" }, { "es", "Distancia" }, { "it", "Distanza" }, { "de", "Tiefe" }, { "nl", "Diepte" }, { "pt", "Distância" }, { "pl", "Odległość" }, { "sk", "Vzdialenosť" }, { "da", "Afstand" } },
            ["vr_lbl_size"] = new() { { "fr", "Taille" }, { "en", "Size" }, { "es", "Tamaño" }, { "it", "Dimensione" }, { "de", "Größe" }, { "nl", "Grootte" }, { "pt", "Tamanho" }, { "pl", "Rozmiar" }, { "sk", "Veľkosť" }, { "da", "Størrelse" } },
            ["vr_btn_reset"] = new() { { "fr", "Réinit." }, { "en", "Reset" }, { "es", "Reset" }, { "it", "Reset" }, { "de", "Reset" }, { "nl", "Reset" }, { "pt", "Reset" }, { "pl", "Reset" }, { "sk", "Reset" }, { "da", "Nulstil" } },
            ["vr_anchor_mobile"] = new() { { "fr", "Mobile" }, { "en", "Mobile" }, { "es", "Móvil" }, { "it", "Mobile" }, { "de", "Mobil" }, { "nl", "Mobiel" }, { "pt", "Móvel" }, { "pl", "Ruchome" }, { "sk", "Mobilné" }, { "da", "Mobil" } },
            ["vr_anchor_fixed"] = new() { { "fr", "Fixe" }, { "en", "Fixed" }, { "es", "Fijo" }, { "it", "Fisso" }, { "de", "Fest" }, { "nl", "Vast" }, { "pt", "Fixo" }, { "pl", "Stałe" }, { "sk", "Pevné" }, { "da", "Fast" } },
            ["vr_unavailable_title"] = new() { { "fr", "VR indisponible" }, { "en", "VR unavailable" }, { "es", "VR no disponible" }, { "it", "VR non disponibile" }, { "de", "VR nicht verfügbar" }, { "nl", "VR niet beschikbaar" }, { "pt", "VR indisponível" }, { "pl", "VR niedostępne" }, { "sk", "VR nedostupné" }, { "da", "VR utilgængelig" } },
            ["vr_unavailable_body"] = new() { { "fr", "Impossible d'initialiser SteamVR. Vérifie qu'il est lancé puis réessaie." }, { "en", "Could not initialise SteamVR. Make sure it is running and try again." }, { "es", "No se pudo iniciar SteamVR. Asegúrate de que esté en ejecución e inténtalo de nuevo." }, { "it", "Impossibile inizializzare SteamVR. Assicurati che sia in esecuzione e riprova." }, { "de", "SteamVR konnte nicht initialisiert werden. Stelle sicher, dass es läuft und versuche es erneut." }, { "nl", "Kon SteamVR niet initialiseren. Zorg dat het draait en probeer opnieuw." }, { "pt", "Não foi possível iniciar o SteamVR. Verifica se está em execução e tenta novamente." }, { "pl", "Nie można zainicjować SteamVR. Upewnij się, że jest uruchomiony i spróbuj ponownie." }, { "sk", "Nepodarilo sa inicializovať SteamVR. Uistite sa, že beží, a skúste znova." }, { "da", "Kunne ikke initialisere SteamVR. Sørg for, at det kører, og prøv igen." } },
            ["vr_wip_title"] = new() { { "fr", "Bientôt disponible" }, { "en", "Coming soon" }, { "es", "Próximamente" }, { "it", "Prossimamente" }, { "de", "Bald verfügbar" }, { "nl", "Binnenkort beschikbaar" }, { "pt", "Em breve" }, { "pl", "Wkrótce" }, { "sk", "Čoskoro k dispozícii" }, { "da", "Kommer snart" } },
            ["vr_wip_body"] = new() { { "fr", "Les overlays VR sont en cours de développement et seront activés dans une prochaine version." }, { "en", "VR overlays are in development and will be enabled in a future release." }, { "es", "Los overlays VR están en desarrollo y se activarán en una versión futura." }, { "it", "Gli overlay VR sono in sviluppo e saranno attivati in una prossima versione." }, { "de", "VR-Overlays sind in Entwicklung und werden in einer zukünftigen Version aktiviert." }, { "nl", "VR-overlays zijn in ontwikkeling en worden in een toekomstige versie geactiveerd." }, { "pt", "Os overlays VR estão em desenvolvimento e serão ativados numa versão futura." }, { "pl", "Nakładki VR są w trakcie opracowywania i zostaną włączone w przyszłej wersji." }, { "sk", "VR overlayy sú vo vývoji a budú povolené v budúcej verzii." }, { "da", "VR overlays er under udvikling og vil blive aktiveret i en fremtidig version." } },
            ["diag_send_failed_body"] = new() { { "fr", "Le diagnostic n'a pas pu être envoyé à Guardian." }, { "en", "The diagnostic could not be sent to Guardian." }, { "es", "No se pudo enviar el diagnóstico a Guardian." }, { "it", "Impossibile inviare la diagnostica a Guardian." }, { "de", "Diagnose konnte nicht an Guardian gesendet werden." }, { "nl", "De diagnose kon niet naar Guardian worden verzonden." }, { "pt", "Não foi possível enviar o diagnóstico para Guardian." }, { "pl", "Nie można wysłać diagnostyki do Guardian." }, { "sk", "Diagnostiku sa nepodarilo odoslať do Guardian." }, { "da", "Diagnosen kunne ikke sendes til Guardian." } },
            ["btn_event_locked"] = new() { { "fr", "Event ●" }, { "en", "Event ●" } },
            ["btn_event_unlocked"] = new() { { "fr", "Event ✓ {0}" }, { "en", "Event ✓ {0}" } },
            ["event_status_checking"] = new() { { "fr", "Vérification…" }, { "en", "Checking…" } },
            ["event_status_not_registered_title"] = new() { { "fr", "Aucun événement actif" }, { "en", "No active event" }, { "es", "Sin evento activo" }, { "it", "Nessun evento attivo" }, { "de", "Kein aktives Event" }, { "nl", "Geen actief evenement" }, { "pt", "Sem evento ativo" }, { "pl", "Brak aktywnego wydarzenia" }, { "sk", "Žiadna aktívna udalosť" }, { "da", "Ingen aktiv begivenhed" } },
            ["event_status_not_registered_body"] = new() { { "fr", "Aucun événement n'est pour le moment activé." }, { "en", "No event is currently active." }, { "es", "Ningún evento está activo en este momento." }, { "it", "Nessun evento è attualmente attivo." }, { "de", "Aktuell ist kein Event aktiv." }, { "nl", "Er is momenteel geen evenement actief." }, { "pt", "Nenhum evento está ativo no momento." }, { "pl", "Obecnie nie ma aktywnego wydarzenia." }, { "sk", "Momentálne nie je aktívna žiadna udalosť." }, { "da", "Ingen begivenhed er aktiv i øjeblikket." } },
            ["event_status_check_failed_title"] = new() { { "fr", "Erreur de vérification" }, { "en", "Verification error" } },
            ["event_status_check_failed_body"] = new() { { "fr", "Impossible de vérifier votre inscription : {0}" }, { "en", "Could not verify your registration: {0}" } },
            ["race_ended_notice"] = new() { { "fr", "La course est terminée. Les overlays Race control et Race radio ont été fermés." }, { "en", "The race has ended. Race control and Race radio overlays have been closed." } }
        };
#endif
        /// <summary>
        /// Lookup order: the active language first, then French, then the key itself. A key that
        /// exists but lacks both the active language and French returns the key, not some other
        /// language. Returning the key instead of throwing lets a missing text show up in the
        /// interface as its identifier rather than crash the form. Passing a null key throws
        /// ArgumentNullException from Dictionary.TryGetValue.
        /// </summary>
        public static string Get(string key)
        {
            // Several entries hold only "fr" and "en", such as "version_unsupported",
            // "language_active", "btn_delta_cover" and the diag_dialog_* keys. For any of the
            // other eight languages these fall through to French, not English.
            if (Translations.TryGetValue(key, out var langs))
            {
                // CurrentLanguage is a public field, so it can be assigned directly without going
                // through SetLanguage. In that case it may hold a code with no entry in any
                // language, and every lookup then falls back to French. Keys are compared
                // case-sensitively, so "FR" does not match "fr".
                if (langs.TryGetValue(CurrentLanguage, out var value))
                    return value;
                // Fallback FR
                if (langs.TryGetValue("fr", out var frValue))
                    return frValue;
            }
            // The key is returned as-is, so callers cannot tell a missing translation apart from a
            // text that happens to equal its key.
            return key;
        }

        /// <summary>
        /// Returns the text for a key with its {n} placeholders filled from args. Extra arguments
        /// beyond those the template uses are ignored by string.Format. A template with no
        /// placeholders comes back unchanged whatever is passed. Because the two overloads share a
        /// name, a call with a key and no extra arguments binds to Get(string) and skips
        /// formatting. A stored text with literal braces is therefore returned untouched by that
        /// call.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // The lookup runs first, so the language choice, the French fallback and the return of
            // the bare key all apply before formatting. An unknown key with no placeholders
            // therefore comes back as the key itself, and it never throws.
            string template = Get(key);
            try
            {
                // Always formats with the invariant culture, so numbers passed as arguments look
                // the same whatever the Windows regional settings are. A decimal lap time such as
                // 83.456 stays "83.456" and never turns into "83,456" on a French or German
                // machine. Callers that want a localised number must format it themselves and pass
                // it in as a string.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, template, args);
            }
            catch (FormatException)
            {
                // Traduction corrompue (placeholder manquant/en trop) : retourne le template brut
                // plutôt que de faire exploser le formatage UI.
                return template;
            }
        }

        /// <summary>
        /// Only codes that are keys of LanguageFlags are accepted. This keeps CurrentLanguage
        /// inside the ten supported languages, at least when it is set this way. A null, empty or
        /// unknown code is ignored without any error, and the previous language stays active. The
        /// check is case-sensitive, so "EN" is rejected. Texts already shown are not refreshed
        /// here. The "language_active" text tells the user to restart for the change to apply.
        /// </summary>
        public static void SetLanguage(string lang)
        {
            // IsNullOrEmpty is checked before ContainsKey because ContainsKey throws on a null
            // key.
            if (!string.IsNullOrEmpty(lang) && LanguageFlags.ContainsKey(lang))
                CurrentLanguage = lang;
        }
    }
}
