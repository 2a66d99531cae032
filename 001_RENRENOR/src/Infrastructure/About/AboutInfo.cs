/*
 * Fixed texts of the About page: the activities the assistant covers, in the order the page lists
 * them.
 */
using System.Collections.Generic;

namespace RENRENOR.Infrastructure.About;

/// <summary>
/// Holds only static data and no logic, so adding or changing an activity means editing one string
/// in Activities; nothing in this class builds or filters the list.
/// </summary>
public static class AboutInfo
{
    /// <summary>
    /// Get-only and filled once when the type is first used, so every read returns the same
    /// nine-item list, and the IReadOnlyList type offers callers no Add or Remove. Each entry is
    /// one complete Romanian sentence ending in a period; new ones should follow that form.
    /// </summary>
    public static IReadOnlyList<string> Activities { get; } =
    [
        "Transfer de documente SAGA între firme: intrări, ieșiri, jurnal bancă, registru de casă, valută, producție.",
        "Export și import de nomenclatoare: furnizori, clienți, articole.",
        "Clonarea nomenclatoarelor și a planului de conturi dintr-o firmă în altele.",
        "Citirea extraselor bancare PDF și exportul lor în MT940 / JSON.",
        "Backup, verificare și restaurare a bazelor de date, local și pe VPS.",
        "Verificarea codurilor fiscale la ANAF (TVA, inactivi, e-Factura, bilanțuri).",
        "Ordine de plată și foi de vărsământ, cu PDF, tipărire și e-mail.",
        "Portofoliul firmelor: alerte pentru backup vechi, firme inactive sau neînscrise în e-Factura.",
        "Rapoarte de activitate și istoricul operațiunilor.",
    ];
}
