/*
 * Lists six company variants; Default comes first, so its underlying value is zero.
 */
using SQLite;

namespace JalvaTro.Core
{
    public enum AppCompanies
    {
        Default,
        Test,
        LP,
        DRALETO,
        DRALETOTest,
        Devel

    }
}
