/// <summary>
/// Localization: languages and translations. Spanish is the default;
/// English and German follow. It first looks in the help texts, and falls
/// back to the general table when there is nothing there.
/// </summary>
public static class Localizacion
{
    /// <summary>
    /// Expression-bodied property: it reads the saved settings on every access and holds no copy of
    /// its own. Setting SistemaGuardado.Ajustes.idioma therefore switches language immediately. The
    /// value indexes each translation array: 0 is Spanish, 1 is English, 2 is German. Values
    /// outside that range are clamped in T only for Tabla lookups.
    /// </summary>
    public static int Idioma => SistemaGuardado.Ajustes.idioma;

    /// <summary>
    /// Resolves a key to text in the current language in up to three steps: the help-text store,
    /// then Tabla, then the key itself. Strings come back exactly as stored, so rich-text tags such
    /// as &lt;sprite name="ZL"&gt;, &lt;sup&gt; and the \n breaks pass through unchanged and must
    /// be rendered by whatever displays them. Idioma is read again on each step, so a language
    /// change shows up on the next call without any reload. Callers that cache a result keep the
    /// old language until they call T again.
    /// </summary>
    public static string T(string clave)
    {
        // Anything TextosAyuda resolves wins over Tabla, even when Tabla holds the same key.
        // Entries such as ayuda_nivel1 in the table are used only when this lookup returns false.
        // The language index goes to TextosAyuda unclamped, so any range handling for it belongs
        // to that method, not to the Clamp below.
        if (TextosAyuda.TryObtener(clave, Idioma, out string desdeJson)) return desdeJson;
        // The Clamp keeps any Idioma inside the array. For example, Idioma 3 with a three-element
        // entry gives index 2 (German), and Idioma -1 gives index 0 (Spanish). Every entry shown
        // has three elements in the order Spanish, English, German, and the clamp relies on each
        // array having at least one. Key matching uses the default string comparer, so it is
        // case-sensitive. The collection initializer calls Add for each entry, so a repeated key
        // would throw during static initialization and make every call to T fail.
        if (Tabla.TryGetValue(clave, out string[] traducciones))
            return traducciones[UnityEngine.Mathf.Clamp(Idioma, 0, traducciones.Length - 1)];
        // The warning is written on every call with an unknown key, not once per key. A key that
        // is requested every frame will therefore log every frame.
        UnityEngine.Debug.LogWarning("[Lumi] Clave de localización desconocida: " + clave);
        // Returning the key means the UI shows the identifier itself instead of an empty or null
        // string. For example, T("nivel71") returns "nivel71", because the table jumps from
        // nivel70 and has no such entry.
        return clave;
    }

    // ------------------------------------------------------------------
    // The table: key → { Spanish, English, German }
    // ------------------------------------------------------------------
    private static readonly System.Collections.Generic.Dictionary<string, string[]> Tabla =
        new System.Collections.Generic.Dictionary<string, string[]>
    {
        // --- Main menu and common controls ---
        { "empezar",          new[] { "Empezar",                     "Start",                     "Starten" } },
        { "empezar_seguro",   new[] { "¿Borrar todo?",               "Erase all?",                "Alles löschen?" } },
        { "continuar",        new[] { "Continuar",                   "Continue",                 "Weiter" } },
        { "niveles_demo",     new[] { "Niveles (demo)",              "Levels (demo)",             "Level (Demo)" } },
        { "niveles",          new[] { "Niveles",                     "Levels",                    "Level" } },
        { "como_jugar",       new[] { "Cómo se juega",               "How to play",               "Spielanleitung" } },
        { "historia",         new[] { "La historia",                 "The story",                 "Die Geschichte" } },

        // --- How to play ---
        { "como_jugar_texto", new[] {
            "Puedes jugar con los dos Joy-Con<sup>™</sup> sueltos, uno en cada mano, o con el mando Pro. Con los Joy-Con<sup>™</sup> manda el gesto de cada mano; con el mando Pro, cada stick.\n\nLumi sigue la luz de tu linterna: apunta a donde quieras que vaya y ella irá, siempre que el camino esté despejado.\n\nLINTERNA - mano izquierda. Mueve el Joy-Con<sup>™</sup> izquierdo (o el stick izquierdo) para llevar la luz. Con <sprite name=\"ZL\"> la CONCENTRAS: así llega más lejos y despierta los cristales. Con <sprite name=\"L\"> Lumi se queda quieta y deja de seguirla; pulsa otra vez y te sigue de nuevo.\n\nVIENTO - mano derecha. El gesto es el viento: un movimiento suave del Joy-Con<sup>™</sup> derecho es una brisa, y un manotazo, una ráfaga. Con <sprite name=\"ZR\"> soplas sin moverte, y con <sprite name=\"R\"> el remolino gira al revés. El viento aparta la niebla, las hojas y las semillas, y rompe las telarañas que alumbres.\n\nSi la luz o el viento se descolocan, pulsa <sprite name=\"X\"> para recentrar el Joy-Con<sup>™</sup> derecho y <sprite name=\"UP\"> para el izquierdo.",
            "You can play with the two Joy-Con<sup>™</sup> controllers, one in each hand, or with the Pro Controller. With the Joy-Con<sup>™</sup> the movement of each hand is the control; with the Pro Controller, each stick is.\n\nLumi follows your lantern light: point where you want her to go and she will, as long as the path is clear.\n\nLANTERN - left hand. Move the left Joy-Con<sup>™</sup> (or the Left Stick) to carry the light. <sprite name=\"ZL\"> FOCUSES it: it reaches further and wakes the crystals. <sprite name=\"L\"> makes Lumi stay put and stop following it; press again and she follows you once more.\n\nWIND - right hand. The gesture is the wind: a gentle move of the right Joy-Con<sup>™</sup> is a breeze, a sharp swipe is a gust. <sprite name=\"ZR\"> blows without moving, and <sprite name=\"R\"> spins the swirl the other way. Wind clears fog, leaves and seeds, and breaks the cobwebs you light up.\n\nIf the light or the wind drift off centre, press <sprite name=\"X\"> to re-centre the right Joy-Con<sup>™</sup> and <sprite name=\"UP\"> for the left one.",
            "Du kannst mit den beiden Joy-Con<sup>™</sup> spielen, einen in jeder Hand, oder mit dem Pro Controller. Mit den Joy-Con<sup>™</sup> steuert die Bewegung jeder Hand; mit dem Pro Controller je ein Stick.\n\nLumi folgt dem Licht deiner Laterne: zeige dorthin, wo sie hinsoll, und sie fliegt hin - solange der Weg frei ist.\n\nLATERNE - linke Hand. Bewege den linken Joy-Con<sup>™</sup> (oder den linken Stick), um das Licht zu führen. <sprite name=\"ZL\"> BÜNDELT es: so reicht es weiter und weckt die Kristalle. Mit <sprite name=\"L\"> bleibt Lumi stehen und folgt ihm nicht mehr; drücke erneut, und sie folgt dir wieder.\n\nWIND - rechte Hand. Die Geste ist der Wind: eine sanfte Bewegung des rechten Joy-Con<sup>™</sup> ist eine Brise, ein kräftiger Schwung eine Bö. Mit <sprite name=\"ZR\"> pustest du, ohne dich zu bewegen, und mit <sprite name=\"R\"> dreht sich der Wirbel andersherum. Der Wind vertreibt Nebel, Blätter und Samen und zerreißt die Spinnweben, die du beleuchtest.\n\nWenn Licht oder Wind verrutschen, drücke <sprite name=\"X\">, um den rechten Joy-Con<sup>™</sup> neu zu zentrieren, und <sprite name=\"UP\"> für den linken." } },
        { "como_jugar_mando", new[] {
            "Con los Joy-Con<sup>™</sup> unidos a la consola, puestos en su soporte, o con el mando Pro, todo se hace con los sticks y los botones.\n\nLINTERNA - stick izquierdo. Mueve la luz por la pantalla y Lumi va a donde apuntes. Con <sprite name=\"ZL\"> la CONCENTRAS: así llega más lejos y despierta los cristales.\n\nVIENTO - stick derecho. Mueve el punto desde el que sopla. Con <sprite name=\"ZR\"> soplas sin moverte, y con <sprite name=\"R\"> el remolino gira al revés.\n\nCon <sprite name=\"L\"> Lumi se queda quieta y deja de seguir la luz; pulsa otra vez y te sigue de nuevo.",
            "With the Joy-Con<sup>™</sup> controllers attached to the console, in their grip, or with the Pro Controller, everything is done with the sticks and buttons.\n\nLANTERN - left stick. Move the light around the screen and Lumi goes wherever you point. <sprite name=\"ZL\"> FOCUSES it: it reaches further and wakes the crystals.\n\nWIND - right stick. Move the point the wind blows from. <sprite name=\"ZR\"> blows without moving, and <sprite name=\"R\"> spins the swirl the other way.\n\n<sprite name=\"L\"> makes Lumi stay put and stop following the light; press again and she follows you once more.",
            "Mit den an die Konsole angedockten Joy-Con<sup>™</sup>, in ihrer Halterung, oder mit dem Pro Controller läuft alles über die Sticks und Tasten.\n\nLATERNE - linker Stick. Bewege das Licht über den Bildschirm; Lumi fliegt dorthin, wohin du zeigst. <sprite name=\"ZL\"> BÜNDELT es: so reicht es weiter und weckt die Kristalle.\n\nWIND - rechter Stick. Bewege den Punkt, von dem der Wind weht. Mit <sprite name=\"ZR\"> pustest du, ohne dich zu bewegen, und mit <sprite name=\"R\"> dreht sich der Wirbel andersherum.\n\nMit <sprite name=\"L\"> bleibt Lumi stehen und folgt dem Licht nicht mehr; drücke erneut, und sie folgt dir wieder." } },
        { "como_jugar_joycon", new[] {
            "Con un Joy-Con<sup>™</sup> en cada mano, el movimiento de tus manos ES el mando.\n\nLINTERNA - mano izquierda. Apunta con el Joy-Con<sup>™</sup> izquierdo y la luz va donde apuntes. Con <sprite name=\"ZL\"> la CONCENTRAS: así llega más lejos y despierta los cristales. Con <sprite name=\"L\"> Lumi se queda quieta y deja de seguir la luz.\n\nVIENTO - mano derecha. El gesto es el viento: un movimiento suave es una brisa, y un manotazo, una ráfaga. Con <sprite name=\"ZR\"> soplas sin moverte, y con <sprite name=\"R\"> el remolino gira al revés.\n\nSi la luz o el viento se descolocan, pulsa <sprite name=\"X\"> para recentrar el Joy-Con<sup>™</sup> derecho y <sprite name=\"UP\"> para el izquierdo.",
            "With one Joy-Con<sup>™</sup> in each hand, the movement of your hands IS the controller.\n\nLANTERN - left hand. Aim with the left Joy-Con<sup>™</sup> and the light goes wherever you point. <sprite name=\"ZL\"> FOCUSES it: it reaches further and wakes the crystals. <sprite name=\"L\"> makes Lumi stay put and stop following the light.\n\nWIND - right hand. The gesture is the wind: a gentle move is a breeze, a sharp swipe is a gust. <sprite name=\"ZR\"> blows without moving, and <sprite name=\"R\"> spins the swirl the other way.\n\nIf the light or the wind drift off centre, press <sprite name=\"X\"> to re-centre the right Joy-Con<sup>™</sup> and <sprite name=\"UP\"> for the left one.",
            "Mit je einem Joy-Con<sup>™</sup> in jeder Hand IST die Bewegung deiner Hände der Controller.\n\nLATERNE - linke Hand. Ziele mit dem linken Joy-Con<sup>™</sup>, und das Licht folgt deinem Zeigen. <sprite name=\"ZL\"> BÜNDELT es: so reicht es weiter und weckt die Kristalle. Mit <sprite name=\"L\"> bleibt Lumi stehen und folgt dem Licht nicht mehr.\n\nWIND - rechte Hand. Die Geste ist der Wind: eine sanfte Bewegung ist eine Brise, ein kräftiger Schwung eine Bö. Mit <sprite name=\"ZR\"> pustest du, ohne dich zu bewegen, und mit <sprite name=\"R\"> dreht sich der Wirbel andersherum.\n\nWenn Licht oder Wind verrutschen, drücke <sprite name=\"X\">, um den rechten Joy-Con<sup>™</sup> neu zu zentrieren, und <sprite name=\"UP\"> für den linken." } },
        { "solapa_mando",  new[] { "Mando",       "Controller",     "Controller" } },
        { "solapa_joycon", new[] { "Joy-Con<sup>™</sup>", "Joy-Con<sup>™</sup>", "Joy-Con<sup>™</sup>" } },
        { "ajustes",          new[] { "Ajustes",                     "Settings",                  "Optionen" } },
        { "salir",            new[] { "Salir",                       "Quit",                      "Beenden" } },
        { "pausa",            new[] { "Pausa",                       "Pause",                     "Pause" } },
        { "reiniciar_nivel",  new[] { "Reiniciar nivel",             "Restart level",             "Level neu starten" } },
        { "menu_principal",   new[] { "Menú principal",              "Main menu",                 "Hauptmenü" } },

        // --- Settings ---
        { "sens_luz",       new[] { "Sensibilidad de la luz",  "Light sensitivity", "Lichtempfindlichkeit" } },
        { "sens_viento",    new[] { "Sensibilidad del viento", "Wind sensitivity",  "Windempfindlichkeit" } },
        { "vibracion",      new[] { "Vibración",               "Rumble",            "Vibration" } },
        { "vol_musica",     new[] { "Volumen música",          "Music volume",     "Musiklautstärke" } },
        { "vol_efectos",    new[] { "Volumen efectos",         "Effects volume",   "Effektlautstärke" } },
        { "vol_ambiente",   new[] { "Volumen ambiente",        "Ambience volume",  "Umgebungslautstärke" } },
        { "idioma",         new[] { "Idioma",                  "Language",          "Sprache" } },
        { "subtitulos",     new[] { "Subtítulos de sonido",   "Sound subtitles",  "Ton-Untertitel" } },
        { "postproceso",    new[] { "Postprocesado",           "Post-processing",  "Nachbearbeitung" } },
        { "volver",         new[] { "Volver",                  "Back",             "Zurück" } },
        { "vib_apagada",    new[] { "Apagada",                 "Off",              "Aus" } },
        { "vib_suave",      new[] { "Suave",                   "Soft",             "Sanft" } },
        { "vib_encendida",  new[] { "Encendida",               "On",               "An" } },
        { "si",             new[] { "Sí", "Yes", "Ja" } },
        { "no",             new[] { "No", "No", "Nein" } },

        // --- Level names ---
        { "nivel1",  new[] { "Primer Vuelo",         "First Flight",         "Erster Flug" } },
        { "nivel2",  new[] { "Primera Chispa",       "First Spark",             "Erster Funke" } },
        { "nivel3",  new[] { "Sendero de Polen",     "Pollen Path",             "Pollenpfad" } },
        { "nivel4",  new[] { "Primer Aliento",        "First Breath",             "Erster Atem" } },
        { "nivel5",  new[] { "Hojas en Danza",       "Dancing Leaves",         "Tanzende Blätter" } },
        { "nivel6",  new[] { "Primer Encuentro",     "First Encounter",     "Erste Begegnung" } },
        { "nivel7",  new[] { "Telarañas en el Bosque","Cobwebs in the Forest","Spinnweben im Wald" } },
        { "nivel8",  new[] { "Concierto de Cristales","Crystal Concert",   "Kristallkonzert" } },
        { "nivel9",  new[] { "El Seto Dormido", "The Sleeping Hedge", "Die schlafende Hecke" } },
        { "nivel10", new[] { "Velo de Niebla",  "Veil of Mist",      "Nebelschleier" } },
        { "nivel11", new[] { "Alfombra de Hojas","Carpet of Leaves", "Blätterteppich" } },
        { "nivel12", new[] { "Seda en la Oscuridad","Silk in the Dark","Seide im Dunkeln" } },
        { "nivel13", new[] { "Tres Luces",      "Three Lights",      "Drei Lichter" } },
        { "nivel14", new[] { "Semillas al Farol","Seeds to the Lantern","Samen zur Laterne" } },
        { "nivel15", new[] { "El Paso de las Zarzas","The Bramble Pass","Der Dornenpfad" } },
        { "nivel16", new[] { "Seda entre la Niebla","Silk in the Mist","Seide im Nebel" } },
        { "nivel17", new[] { "La Niebla Roja",  "The Red Mist",       "Der rote Nebel" } },
        { "nivel18", new[] { "Hojas y Espinas", "Leaves and Thorns",  "Laub und Dornen" } },
        { "nivel19", new[] { "La Víspera",      "The Eve",            "Der Vorabend" } },
        { "nivel20", new[] { "Vilanos al Viento","Seeds on the Wind", "Samen im Wind" } },
        { "nivel31", new[] { "Hojas y Espinas",  "Leaves and Thorns", "Laub und Dornen" } },
        { "nivel32", new[] { "Seda Mojada",      "Wet Silk",          "Nasse Seide" } },
        { "nivel33", new[] { "Dos Faroles",      "Two Lanterns",      "Zwei Laternen" } },
        { "nivel34", new[] { "La Piedra Grabada","The Carved Stone",  "Der geritzte Stein" } },
        { "nivel35", new[] { "Paciencia",        "Patience",          "Geduld" } },
        { "nivel36", new[] { "La Mecha de Luz",  "The Light Fuse",    "Die Lichtzündschnur" } },
        { "nivel37", new[] { "Tres Chispas",     "Three Sparks",      "Drei Funken" } },
        { "nivel38", new[] { "No Despiertes a Nadie","Wake No One",   "Wecke niemanden" } },
        { "nivel39", new[] { "Sueño Ligero",     "Light Sleep",       "Leichter Schlaf" } },
        { "nivel40", new[] { "La Losa",          "The Slab",          "Die Platte" } },
        { "nivel41", new[] { "Peso y Viento",    "Weight and Wind",   "Gewicht und Wind" } },
        { "nivel42", new[] { "El Rayo Torcido",  "The Bent Beam",     "Der gebogene Strahl" }},
        { "nivel43", new[] { "Dos Cerrojos",     "Two Locks",         "Zwei Riegel" } },
        { "nivel44", new[] { "Compás y Sueño",   "Rhythm and Sleep",  "Takt und Schlaf" } },
        { "nivel45", new[] { "La Lente Lejana",  "The Far Lens",      "Die ferne Linse" } },
        { "nivel46", new[] { "Pasillos Dormidos","Sleeping Corridors","Schlafende Gänge" } },
        { "nivel47", new[] { "Todo a la Vez",    "All at Once",       "Alles auf einmal" } },
        { "nivel48", new[] { "La Antevispera",   "Two Nights Before", "Zwei Nächte davor" } },
        { "nivel49", new[] { "La Última Prueba", "The Last Trial",    "Die letzte Prüfung" } },
        { "nivel30", new[] { "El Claro de en Medio","The Middle Glade","Die mittlere Lichtung" } },
        { "nivel50", new[] { "Luces Cruzadas",   "Crossed Lights",    "Gekreuzte Lichter" } },
        { "nivel51", new[] { "El Jardín de Semillas","The Seed Garden","Der Samengarten" } },
        { "nivel52", new[] { "El Avispero",      "The Wasps' Nest",   "Das Wespennest" } },
        { "nivel53", new[] { "El Desfiladero",   "The Gorge",         "Die Schlucht" } },
        { "nivel54", new[] { "La Boca del Hormiguero","The Anthill's Mouth","Am Eingang des Ameisenbaus" } },
        { "nivel55", new[] { "Galerías de Tierra","Earthen Tunnels", "Erdgänge" } },
        { "nivel56", new[] { "Hacia la Luna",    "Toward the Moon",   "Dem Mond entgegen" } },
        { "nivel57", new[] { "El Relevo del Rocío","The Dew Relay",   "Staffellauf im Tau" } },
        { "nivel58", new[] { "La Araña Madre",   "The Mother Spider", "Die Spinnenmutter" } },
        { "nivel59", new[] { "La Bruma del Estanque","Mist on the Pond","Nebel über dem Teich" } },
        { "nivel60", new[] { "El Laberinto del Humedal","The Marsh Maze","Das Sumpflabyrinth" } },
        { "nivel61", new[] { "Faroles en el Juncal","Lanterns in the Reeds","Laternen im Schilf" } },
        { "nivel62", new[] { "El Espejo de la Garza","The Heron's Mirror","Der Spiegel des Reihers" } },
        { "nivel63", new[] { "Cristales en la Bruma","Crystals in the Haze","Kristalle im Dunst" } },
        { "nivel64", new[] { "Piedra y Rayo",    "Stone and Beam",    "Stein und Strahl" } },
        { "nivel65", new[] { "La Avispa Reina",  "The Queen Wasp",    "Die Wespenkönigin" } },
        { "nivel66", new[] { "Lluvia de Escarabajos","Beetle Rain",   "Käferregen" } },
        { "nivel67", new[] { "Doble Relevo",     "Double Relay",      "Doppelte Staffel" } },
        { "nivel68", new[] { "El Gran Cerrojo",  "The Great Lock",    "Das große Schloss" } },
        { "nivel69", new[] { "La Última Vigilia","The Last Vigil",    "Die letzte Nachtwache" } },
        { "nivel70", new[] { "El Último Vuelo",  "The Last Flight",   "Der letzte Flug" } },
        { "nivel21", new[] { "La Gota que Mira", "The Watching Drop", "Der schauende Tropfen" } },
        { "nivel22", new[] { "Setos que Respiran","Breathing Hedges", "Atmende Hecken" } },
        { "nivel23", new[] { "Hilos de Plata",   "Silver Threads",    "Silberfäden" } },
        { "nivel24", new[] { "Dos Gotas",        "Two Drops",         "Zwei Tropfen" } },
        { "nivel25", new[] { "El Compás del Bosque","The Forest's Beat","Der Takt des Waldes" } },
        { "nivel26", new[] { "Espinas y Paciencia","Thorns and Patience","Dornen und Geduld" } },
        { "nivel27", new[] { "El Muro Rojo", "The Red Wall", "Die rote Wand" } },
        { "nivel28", new[] { "Otoño Cerrado", "Deep Autumn", "Tiefer Herbst" } },
        { "nivel29", new[] { "La Última Prueba","The Last Test","Die letzte Prüfung" } },

        // --- Context hints ---
        { "ctx_espejos", new[] {
            "El cristal lanza su rayo hacia arriba. Lleva el remolino a la gota de rocío y mantén <sprite name=\"ZR\"> para girarla; con <sprite name=\"R\"> gira al revés. Apunta el rayo a la niebla roja.",
            "The crystal shoots its beam upward. Bring the swirl to the dew drop and hold <sprite name=\"ZR\"> to turn it; <sprite name=\"R\"> turns it the other way. Steer the beam into the red mist.",
            "Der Kristall schickt seinen Strahl nach oben. Führe den Wirbel zum Tautropfen und halte <sprite name=\"ZR\">, um ihn zu drehen; <sprite name=\"R\"> dreht andersherum. Lenke den Strahl in den roten Nebel." } },
        { "ctx_puertas", new[] {
            "Estos setos se abren y se cierran solos. No hay prisa: espera el hueco y pasa.",
            "These hedges open and close on their own. No rush: wait for the gap and slip through.",
            "Diese Hecken öffnen und schließen sich von selbst. Keine Eile: warte auf die Lücke und schlüpfe hindurch." } },
        { "ctx_examen_nuevo", new[] {
            "Setos que respiran y una gota que mira: espera el momento y apunta el rayo.",
            "Breathing hedges and a watching drop: wait for the moment, then aim the beam.",
            "Atmende Hecken und ein schauender Tropfen: warte den Moment ab und richte den Strahl aus." } },
        { "ctx_flores_hijas", new[] {
            "Las flores hijas son como la Flor Hogar, pero más pequeñas. Lleva a Lumi hasta cada una para despertarla: la Flor Hogar no se abrirá hasta que estén todas encendidas.",
            "The daughter flowers look just like the Home Flower, only smaller. Guide Lumi to each one to wake it: the Home Flower will not open until they are all alight.",
            "Die Tochterblumen sehen aus wie die Heimatblume, nur kleiner. Führe Lumi zu jeder, um sie zu wecken: Die Heimatblume öffnet sich erst, wenn alle leuchten." } },
        { "ctx_cristales", new[] {
            "La flor no despertará hasta que brillen todos los cristales. Sostén la luz sobre cada uno.",
            "The flower will not wake until every crystal shines. Hold the light on each of them.",
            "Die Blume erwacht erst, wenn alle Kristalle leuchten. Halte das Licht auf jeden von ihnen." } },
        { "ctx_semillas_claro", new[] {
            "Enciende una semilla con la luz y empújala con el viento hasta un farol antes de que se apague.",
            "Light a seed with your lantern and push it with the wind to a lantern before it fades.",
            "Entzünde einen Samen mit dem Licht und treibe ihn mit dem Wind zur Laterne, bevor er verlischt." } },
        { "ctx_zarzas", new[] {
            "Las zarzas asustan a Lumi. Llévala por los huecos, sin prisa.",
            "The brambles startle Lumi. Guide her through the gaps, take your time.",
            "Die Dornen erschrecken Lumi. Führe sie ohne Eile durch die Lücken." } },
        { "ctx_telaranas_niebla", new[] {
            "La niebla esconde telarañas. Ábrela con la brisa, alumbra las telarañas para verlas y rómpelas con una ráfaga de viento.",
            "The mist hides cobwebs. Open it with the breeze, shine your light on the cobwebs to see them and break them with a gust of wind.",
            "Der Nebel verbirgt Spinnweben. Öffne ihn mit der Brise, beleuchte die Spinnweben, um sie zu sehen, und zerreiße sie mit einem Windstoß." } },
        { "ctx_niebla_roja", new[] {
            "El viento no puede con la niebla roja. Despierta los dos cristales: el rayo que los une la corta.",
            "The wind cannot shift the red mist. Wake both crystals: the beam that joins them cuts through it.",
            "Gegen den roten Nebel hilft kein Wind. Wecke beide Kristalle: der Strahl zwischen ihnen schneidet ihn auf." } },
        { "ctx_niebla_cristales", new[] {
            "La niebla apaga los cristales. Ábrela con la brisa y, mientras esté clara, ilumínalos.",
            "The mist smothers the crystals. Open it with the breeze and light them while it stays clear.",
            "Der Nebel erstickt die Kristalle. Öffne ihn mit der Brise und entzünde sie, solange es klar ist." } },
        { "ctx_hojas_zarzas", new[] {
            "Aparta las hojas con el viento, pero cuidado: debajo hay zarzas.",
            "Sweep the leaves aside with the wind, but take care: there are brambles beneath.",
            "Fege das Laub mit dem Wind beiseite, aber Vorsicht: darunter liegen Dornen." } },
        { "ctx_vispera", new[] {
            "Todo lo aprendido, junto: aparta, quema, alumbra y busca el hueco.",
            "Everything you have learned, at once: sweep, burn, light and find the gap.",
            "Alles Gelernte auf einmal: fegen, verbrennen, leuchten und die Lücke finden." } },
        { "ctx_laberinto", new[] {
            "Los setos no dejan pasar a Lumi. Busca los huecos y llévala de uno a otro con la luz.",
            "The hedges block Lumi's way. Find the gaps and lead her from one to the next with the light.",
            "Die Hecken versperren Lumi den Weg. Finde die Lücken und führe sie mit dem Licht hindurch." } },
        { "ctx_niebla", new[] {
            "Esta niebla se cierra sola. Ábrela con la brisa y cruza sin entretenerte.",
            "This mist closes again by itself. Open it with the breeze and cross without dawdling.",
            "Dieser Nebel schließt sich von selbst. Öffne ihn mit der Brise und geh zügig hindurch." } },
        { "ctx_hojarasca", new[] {
            "Las hojas tapan el paso. Un manotazo las aparta de golpe; la brisa suave, poco a poco.",
            "The leaves block the way. A sharp swipe sweeps them aside; a gentle breeze, little by little.",
            "Das Laub versperrt den Weg. Ein kräftiger Schwung fegt es beiseite, eine sanfte Brise nach und nach." } },
        { "ctx_telaranas", new[] {
            "Las telarañas solo se ven cuando las alumbra la luz. Ilumínalas y rómpelas con una ráfaga de viento.",
            "Cobwebs can only be seen when the light falls on them. Light them up and break them with a gust of wind.",
            "Spinnweben sieht man nur, wenn das Licht auf sie fällt. Beleuchte sie und zerreiße sie mit einem Windstoß." } },
        { "ctx_runa", new[] {
            "La piedra grabada bebe luz despacio. Concéntrale el haz encima y NO lo apartes hasta que el aro se llene.",
            "The carved stone drinks light slowly. Hold the focused beam on it and don't look away until the ring fills.",
            "Der geritzte Stein trinkt das Licht langsam. Halte den gebündelten Strahl darauf, bis der Ring voll ist." } },
        { "ctx_relevo", new[] {
            "Enciende el primer cristal: su rayo despierta al siguiente, y ese al otro. El último deshace la niebla roja. Y si la niebla arropa un eslabón, apártala soplando: tapado no prende.",
            "Light the first crystal: its beam wakes the next, and that one the next. The last undoes the red mist. And if fog wraps a link of the chain, blow it away: covered, it won't light.",
            "Entzünde den ersten Kristall: sein Strahl weckt den nächsten, und der den übernächsten. Der letzte löst den roten Nebel auf. Und hüllt Nebel ein Kettenglied ein, puste ihn fort: verdeckt zündet es nicht." } },
        { "ctx_durmientes", new[] {
            "Esos bichos duermen. Si les da la luz, despiertan: lleva el haz por otro lado aunque sea más largo.",
            "Those creatures are asleep. Light wakes them: take the beam around, even if it's the long way.",
            "Diese Tierchen schlafen. Licht weckt sie: führe den Strahl außen herum, auch wenn es länger dauert." } },
        { "ctx_placa", new[] {
            "La losa del pedestal abre el paso mientras tenga peso encima. Lleva hasta ella la hoja roja: puedes moverla empujándola con el viento o agarrándola con el viento (mantén <sprite name=\"ZR\"> junto a ella y suéltala sobre la losa).",
            "The slab on the pedestal holds the way open while something rests on it. Bring the red leaf to it: you can move it by pushing it with the wind or by grabbing it with the wind (hold <sprite name=\"ZR\"> next to it and let go over the slab).",
            "Die Platte auf dem Sockel hält den Weg offen, solange etwas darauf liegt. Bring das rote Blatt dorthin: Du kannst es mit dem Wind schieben oder mit dem Wind greifen (halte <sprite name=\"ZR\"> daneben und lass es über der Platte los)." } },
        { "ctx_gota_luz", new[] {
            "Enciende los cuatro cristales, en el orden que quieras: en el centro nacerá una gota de luz. Sostén sobre ella la luz concentrada con <sprite name=\"ZL\"> y estallará, quemando a todos los bichos que alcance su onda. Cuando estalle, los cristales se apagan: vuelve a encenderlos y tendrás otra gota.",
            "Light the four crystals, in any order: a drop of light will be born in the middle. Hold the focused beam on it with <sprite name=\"ZL\"> and it will burst, burning every creature its wave reaches. When it bursts, the crystals go dark: light them again for another drop.",
            "Entzünde die vier Kristalle, in beliebiger Reihenfolge: In der Mitte entsteht ein Lichttropfen. Halte mit <sprite name=\"ZL\"> das gebündelte Licht darauf, und er zerplatzt und verbrennt alle Tierchen, die seine Welle erreicht. Danach erlöschen die Kristalle: Entzünde sie erneut für einen weiteren Tropfen." } },
        { "ctx_hoja_roja", new[] {
            "La hoja roja sirve de peso para la losa del pedestal: mientras esté encima, el paso queda abierto. Puedes moverla empujándola con el viento o agarrándola con el viento (mantén <sprite name=\"ZR\"> junto a ella y suéltala sobre la losa).",
            "The red leaf is the weight for the slab on the pedestal: while it rests there, the way stays open. You can move it by pushing it with the wind or by grabbing it with the wind (hold <sprite name=\"ZR\"> next to it and let go over the slab).",
            "Das rote Blatt ist das Gewicht für die Platte auf dem Sockel: solange es darauf liegt, bleibt der Weg offen. Du kannst es mit dem Wind schieben oder mit dem Wind greifen (halte <sprite name=\"ZR\"> daneben und lass es über der Platte los)." } },
        { "ctx_semilla_antorcha", new[] {
            "La semilla de luz que hay junto a Lumi sirve de antorcha. Enciéndela con la linterna hasta que arda, cógela con el viento (mantén <sprite name=\"ZR\"> junto a ella) y llévala contra los bichos: el que toque su llama arderá. Cada bicho quemado gasta un poco de su luz; si se apaga, vuelve a encenderla.",
            "The seed of light next to Lumi works as a torch. Light it with your lantern until it burns, grab it with the wind (hold <sprite name=\"ZR\"> next to it) and carry it into the creatures: any creature its flame touches will burn. Each one burned uses up a little of its light; if it goes out, light it again.",
            "Der Lichtsamen neben Lumi dient als Fackel. Entzünde ihn mit der Laterne, bis er brennt, greif ihn mit dem Wind (halte <sprite name=\"ZR\"> daneben) und trag ihn gegen die Tierchen: Jedes, das seine Flamme berührt, verbrennt. Jedes verbrannte Tierchen kostet etwas Licht; geht er aus, entzünde ihn erneut." } },
        { "ctx_hormiguero_nido", new[] {
            "Otra vez en el hormiguero: un laberinto de galerías que da vueltas hasta la Flor Hogar. Si un pasillo no tiene salida, desanda y prueba otro.\n\nAlgunas galerías están cerradas con montones de rocas. Ni la luz ni el viento las mueven: carga a Lumi en una flor roja, llévala junto a las rocas y pulsa <sprite name=\"DOWN\"> para que el destello las haga saltar.\n\nEn medio del hormiguero está el nido, lleno de huevos. Las alúas que lo vigilan se lanzan a por Lumi en cuanto se acerca; si se aleja, vuelven a su ronda. Pasa lejos o quítalas de en medio con el destello.",
            "Back in the anthill: a maze of tunnels that winds its way to the Home Flower. If a passage leads nowhere, turn back and try another.\n\nSome tunnels are blocked by piles of rocks. Neither light nor wind can move them: charge Lumi at a red flower, bring her next to the rocks and press <sprite name=\"DOWN\"> so the burst blows them apart.\n\nIn the middle of the anthill lies the nest, full of eggs. The winged ants guarding it dive at Lumi as soon as she comes near; if she moves away, they go back to their rounds. Keep your distance or clear them out with the burst.",
            "Wieder im Ameisenhügel: ein Labyrinth aus Gängen, das sich bis zur Heimatblume windet. Führt ein Gang nirgendwohin, kehr um und versuch einen anderen.\n\nManche Gänge sind von Felshaufen versperrt. Weder Licht noch Wind bewegen sie: Lade Lumi an einer roten Blume auf, bring sie zu den Felsen und drücke <sprite name=\"DOWN\">, damit der Blitz sie sprengt.\n\nMitten im Ameisenhügel liegt das Nest voller Eier. Die geflügelten Ameisen, die es bewachen, stürzen sich auf Lumi, sobald sie näher kommt; entfernt sie sich, kehren sie zu ihrer Runde zurück. Halte Abstand oder räum sie mit dem Blitz aus dem Weg." } },
        { "ctx_flor_roja_blindado", new[] {
            "El escarabajo blindado aguanta varios.",
            "The armoured beetle can take several.",
            "Der gepanzerte Käfer hält mehrere aus." } },
        { "ctx_puerta_hormiguero", new[] {
            "La Flor Hogar ya está abierta, pero se esconde detrás del muro de rocas que tapa la entrada del hormiguero. Ni la luz ni el viento lo mueven, pero el escarabajo blindado sí: embiste como un toro. Lleva a Lumi delante del muro, a la altura del escarabajo, y espera a que camine hacia ella. Cuando se pare a escarbar, aparta a Lumi deprisa o la arrollará: el escarabajo seguirá de largo y se estrellará contra el muro. A la tercera embestida, el muro se vendrá abajo.",
            "The Home Flower is already open, but it hides behind the wall of rocks that blocks the entrance to the anthill. Neither light nor wind can move it, but the armoured beetle can: it charges like a bull. Bring Lumi in front of the wall, level with the beetle, and wait for it to walk towards her. When it stops to scrape the ground, move Lumi out of the way quickly or it will run her down: the beetle will carry on and crash into the wall. On the third charge, the wall will come down.",
            "Die Heimatblume ist schon offen, versteckt sich aber hinter der Felsmauer, die den Eingang zum Ameisenhügel versperrt. Weder Licht noch Wind können ihr etwas anhaben, der gepanzerte Käfer aber schon: Er stürmt los wie ein Stier. Bring Lumi vor die Mauer, auf die Höhe des Käfers, und warte, bis er auf sie zuläuft. Wenn er stehen bleibt und scharrt, bring Lumi schnell aus dem Weg, sonst überrennt er sie: Der Käfer rennt weiter und kracht gegen die Mauer. Beim dritten Ansturm stürzt die Mauer ein." } },
        { "ctx_relevo_espejos", new[] {
            "La cadena de cristales no llega sola. Gira la gota de rocío con el remolino para desviar el rayo.",
            "The crystal chain can't reach on its own. Turn the dew drop with the swirl to bend the beam.",
            "Die Kristallkette reicht nicht allein. Drehe den Tautropfen mit dem Wirbel, um den Strahl umzulenken." } },
        { "ctx_runa_placa", new[] {
            "Dos cerrojos, uno detrás de otro: la runa quiere luz sostenida, la losa quiere peso encima.",
            "Two locks, one after the other: the rune wants steady light, the slab wants weight on it.",
            "Zwei Riegel hintereinander: die Rune will stetiges Licht, die Platte will Gewicht." } },
        { "ctx_puertas_durmientes", new[] {
            "Los setos se abren con su ritmo y hay quien duerme en el pasillo. Espera el hueco y pasa sin alumbrarlos.",
            "The hedges open in their own rhythm, and someone sleeps in the corridor. Wait for the gap and pass without lighting them.",
            "Die Hecken öffnen sich im eigenen Takt, und im Gang schläft jemand. Warte auf die Lücke und leuchte sie nicht an." } },
        { "ctx_secuencia", new[] {
            "Tres cristales, un orden que el bosque guarda en secreto. Prueba sin miedo: si te equivocas se apagan y vuelves a empezar, sin más. Cada acierto sube una nota.",
            "Three crystals, an order the forest keeps secret. Try without fear: get it wrong and they simply go dark, and you start again. Each right one rings a higher note.",
            "Drei Kristalle, eine Reihenfolge, die der Wald für sich behält. Probiere ohne Angst: liegst du falsch, erlöschen sie einfach und du beginnst von vorn. Jeder Treffer klingt eine Note höher." } },
        { "ctx_examen_mayor", new[] {
            "Todo junto, y ya sabes hacerlo: la cadena, la runa, el ritmo de los setos y quien duerme en medio.",
            "Everything at once, and you already know how: the chain, the rune, the hedges' rhythm and the sleeper between them.",
            "Alles auf einmal, und du kannst es längst: die Kette, die Rune, der Takt der Hecken und wer dazwischen schläft." } },
        { "ctx_vacio", new[] {
            "Un claro tranquilo. Lleva la luz por delante y guía a Lumi hasta la flor.",
            "A quiet glade. Carry the light ahead and guide Lumi to the flower.",
            "Eine stille Lichtung. Führe das Licht voran und leite Lumi zur Blume." } },

        // --- Control hints ---
        { "pista_navegar",  new[] { "Navegar",  "Navigate", "Navigieren" } },
        { "pista_aceptar",  new[] { "Aceptar",  "Accept",   "Bestätigen" } },
        { "pista_volver",   new[] { "Volver",   "Back",     "Zurück" } },
        { "pista_cerrar",   new[] { "Cerrar",   "Close",    "Schließen" } },
        { "pista_cambiar_control", new[] { "Mando / Joy-Con", "Controller / Joy-Con", "Controller / Joy-Con" } },
        { "pista_siguiente", new[] { "Siguiente",       "Next",       "Weiter" } },
        { "pista_saltar",    new[] { "Saltar",          "Skip",       "Überspringen" } },
        { "saltar_pelicula", new[] { "Saltar película", "Skip movie", "Film überspringen" } },
        { "ctx_constelacion", new[] {
            "Enciende las 6 estrellas de la libélula con el haz concentrado.",
            "Light the dragonfly's 6 stars with the focused beam.",
            "Entzünde die 6 Sterne der Libelle mit gebündeltem Licht." } },
        { "ctx_grafo", new[] {
            "Activa los nodos en orden, las líneas dibujan el camino.",
            "Activate the nodes in order, the lines draw the path.",
            "Aktiviere die Knoten in Reihenfolge, die Linien zeichnen den Weg." } },
        { "ctx_hojas", new[] {
            "Sopla las hojas gigantes para abrir hueco y cruza antes de que vuelvan.",
            "Blow the giant leaves aside and cross before they drift back.",
            "Puste die Riesenblätter beiseite und fliege durch, ehe sie zurückkehren." } },
        { "ctx_arana", new[] {
            "Atrae a la araña lejos con Lumi y quema cada anclaje con ella posada.",
            "Lure the spider away with Lumi, then burn each anchor with Lumi perched.",
            "Locke die Spinne mit Lumi fort und verbrenne jeden Anker mit Lumi daneben." } },
        { "ctx_semillas", new[] {
            "Enciende las semillas con la luz y sóplalas a su farol antes de que se apaguen.",
            "Light the seeds and blow them to their lantern before they fade.",
            "Entzünde die Samen mit Licht und puste sie zur Laterne, ehe sie verlöschen." } },
        { "ctx_partitura", new[] {
            "Libera las notas, lleva cada color a su hueco y repite la melodía del bosque.",
            "Free the notes, blow each color to its slot and replay the forest's melody.",
            "Befreie die Noten, puste jede Farbe in ihre Lücke und spiele die Melodie nach." } },
        { "ctx_vapor", new[] {
            "Abre cada bolsillo de vapor con la brisa y despierta a las perdidas con la luz.",
            "Open each vapor pocket with the breeze and wake the lost ones with light.",
            "Öffne jede Dunsttasche mit der Brise und wecke die Verlorenen mit Licht." } },

        // --- Help documents ---
        { "ayuda", new[] { "Ayuda", "Help", "Hilfe" } },
        { "ayuda_nivel1", new[] {
            "Mueve la luz: Lumi la sigue a donde apuntes.\nEvita las zarzas, que pinchan y la asustan.\nGuíala hasta la flor que resplandece.",
            "Move the light: Lumi follows wherever you point.\nAvoid the brambles, they sting and scare her.\nGuide her to the glowing flower.",
            "Bewege das Licht: Lumi folgt, wohin du zeigst.\nMeide die Dornen, sie stechen und erschrecken sie.\nFühre sie zur leuchtenden Blume." } },
        { "ayuda_nivel2", new[] {
            "Ilumina las flores dormidas para despertarlas.\nMantén <sprite name=\"ZL\"> para concentrar la luz:\ncarga más rápido y llega más lejos.",
            "Shine your light on sleeping flowers to wake them.\nHold <sprite name=\"ZL\"> to focus the beam:\nit charges faster and reaches further.",
            "Beleuchte schlafende Blumen, um sie zu wecken.\nHalte <sprite name=\"ZL\">, um das Licht zu bündeln:\nes lädt schneller und reicht weiter." } },
        { "ayuda_nivel3", new[] {
            "Algunas flores están lejos: solo el haz concentrado las alcanza.\n¿Ves destellos en la espesura? Una luciérnaga se esconde:\nilumina ese punto unos segundos.",
            "Some flowers are far away: only the focused beam reaches them.\nSee sparkles in the thicket? A firefly is hiding:\nlight that spot for a few seconds.",
            "Manche Blumen sind weit weg: nur gebündeltes Licht erreicht sie.\nFunkelt es im Dickicht? Ein Glühwürmchen versteckt sich:\nbeleuchte die Stelle ein paar Sekunden." } },
        { "ayuda_nivel4", new[] {
            "Tu mano derecha es el viento.\nSacude el Joy-Con<sup>™</sup> derecho para soplar y disipar la niebla.\nMantén <sprite name=\"ZR\"> para un soplido continuo.",
            "Your right hand is the wind.\nFlick the right Joy-Con<sup>™</sup> to puff the fog away.\nHold <sprite name=\"ZR\"> for a steady blow.",
            "Deine rechte Hand ist der Wind.\nSchnippe den rechten Joy-Con<sup>™</sup>, um Nebel wegzupusten.\nHalte <sprite name=\"ZR\"> für stetigen Wind." } },
        { "ayuda_nivel5", new[] {
            "Los montones de hojas esconden flores.\nSóplalos para apartarlos… pero vuelven a juntarse.\n<sprite name=\"ZR\"> es una brisa suave que mantiene el hueco.",
            "Leaf piles hide flowers.\nBlow them away… but they drift back.\n<sprite name=\"ZR\"> is a gentle breeze that keeps the gap open.",
            "Blätterhaufen verstecken Blumen.\nPuste sie weg… doch sie kehren zurück.\n<sprite name=\"ZR\"> ist eine sanfte Brise, die die Lücke offen hält." } },
        { "ayuda_nivel6", new[] {
            "Dos manos a la vez: mantén el viento sobre la niebla del puente\nmientras guías a Lumi con la luz.\nSi la niebla la atrapa, libérala soplando.",
            "Both hands at once: hold the wind over the bridge fog\nwhile guiding Lumi with the light.\nIf the fog traps her, blow her free.",
            "Beide Hände zugleich: halte den Wind über dem Brückennebel,\nwährend du Lumi mit dem Licht führst.\nFängt der Nebel sie, puste sie frei." } },
        { "ayuda_nivel7", new[] {
            "Las telarañas solo se rompen ILUMINADAS:\nluz encima + un golpe de viento.\nSi tiemblan sin romperse, te falta la otra mano.",
            "Cobwebs only break in the LIGHT:\nshine on them + a gust of wind.\nIf they tremble but hold, you're missing the other hand.",
            "Spinnweben reißen nur im LICHT:\nbeleuchte sie + ein Windstoß.\nZittern sie nur, fehlt die andere Hand." } },
        { "ayuda_nivel8", new[] {
            "Los cristales piden un ORDEN: fíjate en la pista inicial.\nLa marea de niebla sube sin descanso:\nsopla HACIA ABAJO para abrir una bahía y contenerla.",
            "The crystals ask for an ORDER: watch the opening hint.\nThe fog tide rises without rest:\nblow DOWNWARD to carve a bay and hold it back.",
            "Die Kristalle verlangen eine REIHENFOLGE: achte auf den Anfangshinweis.\nDie Nebelflut steigt ohne Pause:\npuste NACH UNTEN, um eine Bucht freizuhalten." } },
        { "ayuda_nivel9", new[] {
            "En los claros hay bichos, y Lumi no debe rozar ninguno: si uno la toca, el claro vuelve a empezar.\nSi uno se planta en mitad del paso, quémalo concentrando el haz con <sprite name=\"ZL\">.\nCon la araña no: al alumbrarla se cubre con una telaraña y aguanta. A esa hay que esquivarla.",
            "The clearings have bugs, and Lumi must not brush any of them: if one touches her, the clearing starts over.\nIf one blocks your way, burn it by focusing the beam with <sprite name=\"ZL\">.\nNot the spider: light makes her wrap herself in a web and she holds out. That one you dodge.",
            "Auf den Lichtungen wimmelt es von Insekten, und Lumi darf keines streifen: berührt sie eines, beginnt die Lichtung von vorn.\nSteht dir eines im Weg, verbrenne es mit dem gebündelten Strahl (<sprite name=\"ZL\">).\nNicht die Spinne: im Licht hüllt sie sich in ein Netz und hält stand. Der weichst du aus." } },
    };
}
