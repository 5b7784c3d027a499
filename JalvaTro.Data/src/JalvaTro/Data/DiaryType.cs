/*
 * Enumerates the nine diary kinds, numbered explicitly from 0 through 8 without gaps.
 */
namespace JalvaTro.Data
{
    public enum DiaryType
    {
        BuildingDiary = 0,
        ProjectCentralBuildingDiary = 1,
        SubprojectBuildingDiary = 2,
        SimplifiedConstructionRecord = 3,
        SubcontractorBuildingDiary = 4,
        SpecialWorksDiary = 5,
        OhsDiary = 6,
        OhsBook = 7,
        MaintenanceRailroadBuildingDiary = 8
    }
}
