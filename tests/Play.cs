// Test helpers: the example's scene, with the board painted in a known pattern where needed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
	public static Scene Start(int stage = -1, int addTimeProbability = 5)
	{
		UnityEngine.Random.seed = 1;
		StageData.stageNumber = stage;
		Scene scene = new Scene();
		scene.board.addTimeBlockProbability = addTimeProbability;
		scene.Settle();
		return scene;
	}

	// Every cell a normal block of colour (column + 2 * row) % 5: no two neighbours alike, no move.
	// The reserve, two same-colour blocks in the corner, is a move that keeps the board from being
	// recoloured whenever it comes to rest.
	public static Scene Painted(int releaseCount = 5, bool reserve = true, int addTimeProbability = 5)
	{
		Scene scene = Start(-1, addTimeProbability);
		scene.board.blockReleaseCount = releaseCount;
		foreach(Block block in scene.board.blocks)
		{
			Put(scene, block.indexX, block.indexY, BlockManager.Type.Normal, (block.indexX + 2 * block.indexY) % 5);
		}
		if(reserve)
		{
			Put(scene, 7, 8, BlockManager.Type.SameColorRelease, 0);
			Put(scene, 8, 8, BlockManager.Type.SameColorRelease, 0);
		}
		return scene;
	}

	// Colour 2 at columns 0 and 1 of row 4 and at column 2 of row 3: dragging column 2 down
	// from row 3 to row 4 makes a run of three.
	public static void RunOfThree(Scene scene)
	{
		Put(scene, 0, 4, BlockManager.Type.Normal, 2);
		Put(scene, 1, 4, BlockManager.Type.Normal, 2);
		Put(scene, 2, 3, BlockManager.Type.Normal, 2);
	}

	public static HashSet<(int, int)> Square(int x, int y, int reach)
	{
		return Enumerable.Range(x - reach, 2 * reach + 1).SelectMany(i => Enumerable.Range(y - reach, 2 * reach + 1).Select(j => (i, j))).ToHashSet();
	}

	public static Block Put(Scene scene, int x, int y, BlockManager.Type type, int colour)
	{
		Block block = scene.board.blocks[y, x];
		block.ChangeBlockColor(colour);
		block.SetType((int)type);
		return block;
	}

	public static void Until(Scene scene, Func<bool> condition, int frames = 1200)
	{
		for(int frame = 0; !condition(); ++ frame)
		{
			Assert.True(frame < frames, "the board did not get there in time");
			scene.Frame();
		}
	}

	// Runs frames until a wave is releasing, and gives the cells that it releases.
	public static HashSet<(int, int)> Wave(Scene scene)
	{
		Until(scene, () => scene.board.releaseTotal > 0);
		return Cells(scene, block => block.releaseFlag);
	}

	public static HashSet<(int, int)> Cells(Scene scene, Func<Block, bool> which)
	{
		return scene.board.blocks.Cast<Block>().Where(which).Select(block => (block.indexX, block.indexY)).ToHashSet();
	}
}

// Records the messages that a CallMethod sends it.
public class Recorder : MonoBehaviour
{
	public readonly List<string> calls = new List<string>();

	public void Record(string call)
	{
		calls.Add(call);
	}
}
