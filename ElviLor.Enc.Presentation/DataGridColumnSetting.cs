namespace ElviLor.Enc.Presentation;

/// <summary>
/// DataGrid 컬럼의 표시 설정값
/// </summary>
public class DataGridColumnSetting
{
    #region 컬럼 식별자

    /// <summary>
    /// 컬럼 식별자
    /// </summary>
    public string Id { get; set; }

    #endregion

    #region 배치·크기

    /// <summary>
    /// 컬럼 표시 순서
    /// </summary>
    public int DisplayIndex { get; set; }

    /// <summary>
    /// 컬럼 너비
    /// </summary>
    public double Width { get; set; }

    /// <summary>
    /// 컬럼 너비 단위 — Auto | Star | Pixel
    /// </summary>
    public string WidthUnit { get; set; }
    #endregion

    #region 정렬

    /// <summary>
    /// 정렬 방향 — 0: 오름차순, 1: 내림차순, null: 미정렬
    /// </summary>
    public int? SortDirection { get; set; }

    #endregion
}
