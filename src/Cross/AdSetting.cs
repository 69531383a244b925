//--------------------------------------------------------------
// AdSetting.cs
// 広告の表示位置定義
// 1 :全ての広告(MyVersionはもちろん、SDK含む)
namespace Cross
{
    /// <summary>
    /// Ad placement slots. None is -1, and the placements run from 1 to 15, so each slot's numeric
    /// value identifies it along with its name.
    /// </summary>
    public enum AdSetting
    {
        None = -1,

        Mediation = 1,
        InitInterstitical = 2,
        TitleExitDialog = 3,
        TitleInterstiticalIcon = 4,
        TitleIconLeft = 5,
        TitleIconCenter = 6,
        TitleIconRight = 7,
        ModeSelectInterstiticalIcon = 8,
        ModeSelectIcon = 9,
        StageStartInterstitical = 10,
        ResultInterstitical = 11,
        ResultIconLeft = 12,
        ResultIconCenter = 13,
        ResultIconRight = 14,
        ResultIconRetryRight = 15,
    }
}
