using System;

namespace RevitPOVPlugIn.ViewModels
{
    /// <summary>
    /// Festgelegt welche Bereiche / Filter verarbeitet werden sollen.
    /// Sind mehrere Bereiche ausgewählt werden diese vereinigt.
    /// </summary>
    [Flags]
    public enum RangeType
    {
        /// <summary>
        /// Es werden keine Elemente berücksichtigt
        /// </summary>
        None = 0,
        /// <summary>
        /// Es werden alle Elemente auf allen Ansichten des Projekts berücksichtigt.
        /// </summary>
        Project = 1,
        /// <summary>
        /// Es werden alle Elemente auf der aktiven Ansicht berücksichtigt.
        /// </summary>
        View = 2,
        /// <summary>
        /// Es werden alle ausgewählten Elemente berücksichtigt.
        /// </summary>
        Selection = 4,
        /// <summary>
        /// Es werden alle vorausgewählten Elemente berücksichtigt.
        /// </summary>
        PreSelection = 8,
        /// <summary>
        /// Es werden alle Elemente die der gewählten MEP-Elemente angehören.
        /// Bsp.: MEP-Element Element hat Parameter 'System' - es wird nach allen
        /// Elementen gesucht die diesen gleichen Systemwert (Produktionswasserkreis) besitzen.
        /// </summary>
        System = 16,
        /// <summary>
        /// Es werden alle Elemente berücksichtigt die mit den gewählten,
        /// verbundenen Elementen in einem Zusammenhang stehen.
        /// Bsp.: Gewähltes Roh-/Abwasserleitung hat Stutzen mit angeschlossenen Sammlerleitungen.
        /// </summary>
        Network = 32,
        /// <summary>
        /// Es werden alle folgenden und abgehenden (Zuführer jeder Art) Elemente berücksichtigt.
        /// Eingebundene Elemente werden nur einfach berücksichtigt... somit könnten angeschlossene Sammler/VA nicht erreicht werden.
        /// Bsp.:Gewähltes Roh-/Abwasserleitung hat Stutzen mit angeschlossenen Sammlerleitungen - diese nicht berücksichtigt.
        /// </summary>
        Branch = 64,
        /// <summary>
        /// Es werden alle Räume berücksichtigt. Raumparameter bearbeitet.
        /// </summary>
        Space = 128,
        /// <summary>
        /// Es werden alle Flächen berücksichtigt
        /// </summary>
        Area = 256,
        /// <summary>
        /// Es werden alle Grundrissansichten des Projekts berücksichtigt.
        /// </summary>
        Views = 512,
        /// <summary>
        /// Es werden alle Geschosse des Projekts berücksichtigt.
        /// </summary>
        Levels = 1024,
        /// <summary>
        /// Alle ausgewählten Elemente in diesem Projektdokument berücksichtigt.
        /// </summary>
        SelectionCurrentDocument = 2048,
        /// <summary>
        /// Alle ausgewählten Elemente die sie in den geladenen Revit-Verknüpfungen befinden.
        /// In der Verwendungsliste auf die Elemente klicken und Modifikationen ändern - in Datei zurückschreiben.
        /// </summary>
        SelectionLinkedDocuments = 4096,
        /// <summary>
        /// Es sollen alle Modelle des Projektes verarbeitet werden - aktuell und in Verknüpfungen
        /// </summary>
        Models = 8192,
        /// <summary>
        /// All sixteen low bits set, so it includes every flag up to Models (8192) plus the unused
        /// bits 16384 and 32768; a test such as (value &amp; RangeType.All) == value holds for any
        /// combination of the defined flags. Because each defined value is a distinct power of two,
        /// combinations like View | Selection (2 | 4 = 6) stay distinct and can be split back into
        /// their parts. A new flag must take the next power of two, 16384, to keep this; anything
        /// above 32768 would fall outside All.
        /// </summary>
        All = 0xffff
    }
}
