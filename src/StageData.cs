using UnityEngine;

// ステージデータ
// Resources/StageData.txt の1行が1ステージで、カンマ区切りの7項目を順に data へ並べる:
// [0] 色数 [1] 未使用 [2] 盤面のクリアブロック最大数 [3..5] クリアブロックA/B/Cの数 [6] 配置
public static class StageData
{
	// 選択中のステージ（1から）。-1はステージなし
	public static int stageNumber = -1;

	public static readonly string[] data = ((TextAsset)Resources.Load("StageData")).text.Split(new char[]{',', '\r', '\n'}, System.StringSplitOptions.RemoveEmptyEntries);
}
