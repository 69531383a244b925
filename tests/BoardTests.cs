/*
 * Tests the match-three board end to end through the Play helpers. Each test builds a scene, often
 * one painted with no ready-made run, puts blocks of chosen type and colour, then drives drags,
 * taps and frames and checks what the board exposes. Cells are named (column, row) in Play and in
 * the expected sets, but board.blocks is indexed [row, column], so blocks[4, 2] is column 2 of row
 * 4. Play.Wave returns on the first frame that a release is under way and Play.Until at its
 * condition, so many checks see the board partway through a cascade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Type = BlockManager.Type;

public class BoardTests
{
	/// <summary>
	/// Scans each row and each column in one pass: i picks row i for the across count and column i
	/// for the down count. A count grows while a colour repeats and falls back to 1 when it
	/// changes; a row of colours 2, 2, 2, 0 gives 1, 2, 3, 1, so the row's longest run is 3.
	/// </summary>
	static int LongestRun(BlockManager board)
	{
		int longest = 0;
		for(int i = 0; i < 9; ++ i)
		{
			for(int j = 0, across = 0, down = 0; j < 9; ++ j)
			{
				across = j > 0 && board.blocks[i, j].blockColor == board.blocks[i, j - 1].blockColor ? across + 1 : 1;
				down = j > 0 && board.blocks[j, i].blockColor == board.blocks[j - 1, i].blockColor ? down + 1 : 1;
				longest = Math.Max(longest, Math.Max(across, down));
			}
		}
		return longest;
	}

	[Fact]
	public void TheBoardIsBuiltFromTheTemplateWithNoReadyMadeRun()
	{
		BlockManager board = Play.Start().board;

		Assert.False(board.blockBase.gameObject.activeSelf);
		// Distinct over the 81 cells checks that no block object fills two cells.
		Assert.Equal(81, board.blocks.Cast<Block>().Distinct().Count());
		foreach(Block block in board.blocks)
		{
			Assert.True(block.gameObject.activeSelf);
			Assert.Same(block.transform, block.sprite.transform.parent);
			// Columns go right by blockOffsetX and rows go down, hence the minus on y.
			Assert.Equal(board.blockOffsetX * block.indexX, block.transform.localPosition.x);
			Assert.Equal(-board.blockOffsetY * block.indexY, block.transform.localPosition.y);
		}
		// A run as long as blockReleaseCount would be released before any move, so the new board
		// must hold only shorter ones.
		Assert.True(LongestRun(board) < board.blockReleaseCount);
	}

	[Fact]
	public void AStageTakesItsColoursQuotasAndLayoutFromTheStageData()
	{
		// A layout character's index here sets the expected cell: below 12, type index / 3 and
		// plate life index % 3, so 'e' at 10 is Hinder2 with one plate life; 'a', 'b' and 'c' at
		// 12 to 14 are clear blocks with no plate, '*' is Hide and 'g' a Wall.
		const string codes = "012345678defabc*g";
		Type[] types = { Type.Normal, Type.Hinder, Type.Lock, Type.Hinder2, Type.Clear };
		string layouts = string.Empty;
		// Each stage is seven fields in a row of StageData.data; the seventh is an 81-character
		// layout read row by row.
		for(int stage = 1; stage <= StageData.data.Length / 7; ++ stage)
		{
			string[] fields = StageData.data.Skip(stage * 7 - 7).Take(7).ToArray();
			string layout = fields[6];
			layouts += layout;
			BlockManager board = Play.Start(stage).board;

			Assert.Equal(int.Parse(fields[0]), board.blockColorTotal);
			Assert.Equal(int.Parse(fields[2]), board.clearBlockExistMax);
			// The quota for each kind of clear block counts the stage field and the clear blocks
			// that the layout already places.
			Assert.Equal(int.Parse(fields[3]) + layout.Count(c => c == 'a'), board.clearBlockATotal);
			Assert.Equal(int.Parse(fields[4]) + layout.Count(c => c == 'b'), board.clearBlockBTotal);
			Assert.Equal(int.Parse(fields[5]) + layout.Count(c => c == 'c'), board.clearBlockCTotal);
			// A plate is any cell whose code is below 12 with a nonzero remainder mod 3.
			Assert.Equal(layout.Count(c => codes.IndexOf(c) < 12 && codes.IndexOf(c) % 3 > 0), board.plateTotal);
			foreach(Block block in board.blocks)
			{
				int code = codes.IndexOf(layout[block.indexX + 9 * block.indexY]);
				Assert.Equal(code < 15 ? types[code / 3] : code == 15 ? Type.Hide : Type.Wall, (Type)block.type);
				Assert.Equal(code < 12 ? code % 3 : 0, block.plateLife);
				// Clear blocks take colours 0 to 2 only, one per kind; other cells stay below the
				// stage's colour count.
				Assert.True(block.blockColor < (code / 3 == 4 ? 3 : board.blockColorTotal));
			}
		}
		// Every layout code must turn up in some stage, so every branch above is checked.
		Assert.All(codes, c => Assert.Contains(c, layouts));
	}

	[Fact]
	public void DragAndTapSwapNeighboursAndASwapThatFormsNothingSlidesBack()
	{
		Scene scene = Play.Painted(3);
		BlockManager board = scene.board;

		// A drag from (0, 0) onto its right neighbour: the sprite is first seen moving right,
		// then, as colours 0 and 1 stay put and the offset is back to zero, the swap is seen
		// undone.
		scene.Drag(0, 0, 1, 0);
		Assert.True(board.blocks[0, 0].sprite.transform.localPosition.x > 0);
		scene.Settle();
		Assert.Equal(new[] { 0, 1 }, new[] { board.blocks[0, 0].blockColor, board.blocks[0, 1].blockColor });
		Assert.Equal(Vector3.zero, board.blocks[0, 0].sprite.transform.localPosition);

		Play.RunOfThree(scene);
		scene.Tap(2, 3);
		scene.Tap(2, 4);
		// Two taps on neighbours swap at once: column 2 now has colour 0 from row 4 in row 3 and
		// colour 2 in row 4, before any frame has run.
		Assert.Equal(new[] { 0, 2 }, new[] { board.blocks[3, 2].blockColor, board.blocks[4, 2].blockColor });
		scene.Settle();

		Play.Put(scene, 2, 2, Type.Hinder, 0);
		scene.Press(2, 2);
		// A Hinder cannot be caught, so pressing it leaves no caught block.
		Assert.Null(board.catchBlock);
		scene.Release();
		// A drag onto it swaps nothing, and the next drag is free.
		scene.Drag(2, 1, 2, 2);

		Play.Put(scene, 4, 6, Type.LineXRelease, 0);
		Play.Put(scene, 5, 6, Type.LineYRelease, 1);
		scene.Drag(4, 6, 5, 6);
		// Two specials that form no run still trade places; the types are read straight after the
		// drag.
		Assert.Equal(new[] { Type.LineYRelease, Type.LineXRelease }, new[] { (Type)board.blocks[6, 4].type, (Type)board.blocks[6, 5].type });
	}

	[Fact]
	public void ARunIsReleasedTheBlocksAboveFallAndTheListsAreCalled()
	{
		Scene scene = Play.Painted(3);
		BlockManager board = scene.board;
		// The recorder gets the name in each CallMethod, so the order of calls can be checked at
		// the end.
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		board.swapSuccessCallMethodList.Add(new CallMethod(recorder.gameObject, "Record", "swap"));
		board.judgeTimingCallMethodList.Add(new CallMethod(recorder.gameObject, "Record", "judge"));
		board.comboFinishCallMethodList.Add(new CallMethod(recorder.gameObject, "Record", "combo"));
		board.blockReleaseFuncs.Add(() => recorder.Record("release"));
		Play.RunOfThree(scene);

		// With stopFlag set the drag is ignored: a second later column 2 of row 4 still has its
		// painted colour 0.
		board.stopFlag = true;
		scene.Drag(2, 3, 2, 4);
		scene.Wait(1);
		Assert.Equal(0, board.blocks[4, 2].blockColor);
		board.stopFlag = false;

		scene.Drag(2, 3, 2, 4);
		// The swap completes colour 2 along row 4, so exactly its first three cells are released.
		Assert.Equal(new HashSet<(int, int)> { (0, 4), (1, 4), (2, 4) }, Play.Wave(scene));
		// Colours of columns 0 to 2, rows 0 to 4, are copied before the fall, indexed [row,
		// column].
		int[,] colours = new int[5, 3];
		foreach(Block block in board.blocks)
		{
			if(block.indexX < 3 && block.indexY < 5) colours[block.indexY, block.indexX] = block.blockColor;
		}
		Play.Until(scene, () => board.comboCount > 0);
		for(int x = 0; x < 3; ++ x)
		{
			for(int y = 0; y < 5; ++ y)
			{
				Assert.Equal(Block.Status.Fall, board.blocks[y, x].status);
				// Every block over the released row drops one row: row 3's colour ends in row 4,
				// row 0's in row 1.
				if(y > 0) Assert.Equal(colours[y - 1, x], board.blocks[y, x].blockColor);
			}
		}
		// The first combo plays the release sound at pitch 0.8; a later test expects 0.9 for the
		// second.
		Assert.Equal(0.8f, board.releaseSound.pitch, 3);

		scene.Settle();
		// swap is recorded before anything else and combo only once, as the last call, with judge
		// and release between.
		Assert.Equal("swap", recorder.calls.First());
		Assert.Contains("judge", recorder.calls);
		Assert.Contains("release", recorder.calls);
		Assert.Equal("combo", recorder.calls.Last());
		Assert.Single(recorder.calls, "combo");
	}

	[Theory]
	[InlineData(5, 1, 0, Type.SameColorRelease)]
	[InlineData(4, 1, 0, Type.LineYRelease)]
	[InlineData(4, 0, 1, Type.LineXRelease)]
	public void ALongRunMakesItsSpecialBlockWhereTheSwapEnded(int length, int dx, int dy, Type special)
	{
		// Painted(length) sets blockReleaseCount to length, so a run of exactly that length is
		// released.
		Scene scene = Play.Painted(length);
		// The run starts at (0, 4) across or at (4, 0) down; its last block is dragged in from the side.
		int x = dx == 1 ? 0 : 4;
		int y = dx == 1 ? 4 : 0;
		for(int i = 0; i < length - 1; ++ i)
		{
			Play.Put(scene, x + i * dx, y + i * dy, Type.Normal, 1);
		}
		int endX = x + (length - 1) * dx;
		int endY = y + (length - 1) * dy;
		// The partner sits one step off the run's line: above the last cell for a row run, right
		// of it for a column run. For length 4 across the run is (0, 4) to (3, 4) and the partner
		// (3, 3), dragged down onto (3, 4).
		Play.Put(scene, endX + dy, endY - dx, Type.Normal, 1);

		scene.Drag(endX + dy, endY - dx, endX, endY);
		Play.Until(scene, () => scene.board.comboCount > 0);

		// Expects five across to give SameColorRelease, four across LineYRelease and four down
		// LineXRelease, each on the cell where the swap ended.
		Assert.Equal(special, (Type)scene.board.blocks[endY, endX].type);
	}

	[Fact]
	public void ARunJudgedAfterADragOffTheBoardStillMakesItsSpecial()
	{
		Scene scene = Play.Painted(4);
		BlockManager board = scene.board;
		// Caught at column 0, row 2, then moved left past the edge and a little up: the drag
		// points off the board, so there is no partner.
		scene.Press(0, 2);
		// The pointer is put over row 1 of column 0 and three block widths further left, so the
		// drag leaves the board and no partner is set.
		Input.SetMouse(scene.camera.WorldToScreenPoint(board.blocks[1, 0].transform.position) - new Vector3(3 * board.blockOffsetX, 0, 0), true);
		scene.Frame();
		scene.Release();
		Assert.Null(board.swapBlockPrev);

		for(int x = 0; x < 4; ++ x)
		{
			Play.Put(scene, x, 4, Type.Normal, 1);
		}
		// judgeFlag makes the board judge the new row-4 run of four without a swap.
		board.judgeFlag = true;
		Play.Until(scene, () => board.comboCount > 0);

		// The special still appears, at column 0, the run's first cell.
		Assert.Equal(Type.LineYRelease, (Type)board.blocks[4, 0].type);
	}

	[Fact]
	public void ARowRunCrossingAColumnRunMakesABomb()
	{
		Scene scene = Play.Painted(3);
		// Colour 1 is set on (0, 4), (1, 4), (3, 4) and on (2, 2), (2, 3); moving (3, 4) onto (2,
		// 4) finishes a row run and a column run of three that share that cell.
		foreach((int x, int y) in new[] { (0, 4), (1, 4), (2, 2), (2, 3), (3, 4) })
		{
			Play.Put(scene, x, y, Type.Normal, 1);
		}

		scene.Drag(3, 4, 2, 4);
		Play.Until(scene, () => scene.board.comboCount > 0);

		Assert.Equal(Type.Bomb, (Type)scene.board.blocks[4, 2].type);
	}

	[Theory]
	[InlineData(Type.AutoReleaseLineXRelease)]
	[InlineData(Type.AutoReleaseLineYRelease)]
	[InlineData(Type.AutoReleaseCrossRelease)]
	[InlineData(Type.AutoReleaseBomb)]
	[InlineData(Type.AutoReleaseSameColorRelease)]
	public void ASpecialBlockReleasesItsShape(Type special)
	{
		Scene scene = Play.Painted();
		Play.Put(scene, 4, 4, special, 1);
		// Predicted cells per special: LineX is row 4, LineY column 4, Cross both, Bomb the 3 by 3
		// square, and the same-colour kind every colour-1 block except the two reserve
		// SameColorRelease blocks.
		Func<Block, bool> shape = special switch
		{
			Type.AutoReleaseLineXRelease => b => b.indexY == 4,
			Type.AutoReleaseLineYRelease => b => b.indexX == 4,
			Type.AutoReleaseCrossRelease => b => b.indexX == 4 || b.indexY == 4,
			Type.AutoReleaseBomb => b => Math.Abs(b.indexX - 4) <= 1 && Math.Abs(b.indexY - 4) <= 1,
			_ => b => b.blockColor == 1 && (Type)b.type != Type.SameColorRelease,
		};
		// The expected set is taken before judgeFlag is set, from the colours the cells hold now.
		HashSet<(int, int)> expected = Play.Cells(scene, shape);

		scene.board.judgeFlag = true;

		Assert.Equal(expected, Play.Wave(scene));
	}

	[Fact]
	public void EachSpecialPairDoesWhatItsListSaysOncePerSwap()
	{
		(Type, Type)[] pairs =
		{
			(Type.SameColorRelease, Type.Normal),
			(Type.SameColorRelease, Type.LineXRelease),
			(Type.SameColorRelease, Type.Bomb),
			(Type.SameColorRelease, Type.SameColorRelease),
			(Type.Bomb, Type.LineXRelease),
			(Type.Bomb, Type.Bomb),
			(Type.LineXRelease, Type.LineYRelease),
		};
		foreach((Type a, Type b) in pairs)
		{
			Scene scene = Play.Painted();
			Play.Put(scene, 4, 4, a, 0);
			Play.Put(scene, 4, 5, b, 1);

			scene.Drag(4, 4, 4, 5);
			HashSet<(int, int)> released = Play.Wave(scene);

			// After the swap a stands at (4, 5) and b, of colour 1, at (4, 4).
			HashSet<(int, int)> colourOne = Play.Cells(scene, block => block.blockColor == 1 && (Type)block.type != Type.SameColorRelease);
			// LineX with LineY gives the cross through (4, 5); Bomb with LineX gives three rows
			// around row 5 and three columns around column 4; otherwise a SameColorRelease partner
			// gives the whole board and any other gives every colour-1 block plus (4, 5).
			HashSet<(int, int)> expected = Play.Cells(scene, block => a == Type.LineXRelease ? block.indexY == 5 || block.indexX == 4
				: a == Type.Bomb && b == Type.LineXRelease ? Math.Abs(block.indexY - 5) <= 1 || Math.Abs(block.indexX - 4) <= 1
				: b == Type.SameColorRelease || colourOne.Contains((block.indexX, block.indexY)) || (block.indexX, block.indexY) == (4, 5));
			// Two bombs give a 5 by 5 square around either cell, so both centres are accepted.
			if(b == Type.Bomb && a == Type.Bomb)
			{
				Assert.True(released.SetEquals(Play.Square(4, 5, 2)) || released.SetEquals(Play.Square(4, 4, 2)));
				continue;
			}
			if(b == Type.Bomb)
			{
				// A bomb paired with the same-colour block also takes one other colour: the only
				// colour besides 1 whose normal blocks were all released, plus the 3 by 3 square
				// around (4, 4).
				int other = Enumerable.Range(0, 5).Single(c => c != 1 && Play.Cells(scene, block => block.blockColor == c && (Type)block.type == Type.Normal).IsSubsetOf(released));
				expected.UnionWith(Play.Cells(scene, block => block.blockColor == other && (Type)block.type == Type.Normal));
				expected.UnionWith(Play.Square(4, 4, 1));
			}
			Assert.Equal(expected, released);
			if(b == Type.LineXRelease && a == Type.SameColorRelease)
			{
				// With LineX as the partner, each colour-1 block is set to become a line release,
				// either way.
				Assert.All(colourOne, cell => Assert.Contains((Type)scene.board.blocks[cell.Item2, cell.Item1].changeType, new[] { Type.AutoReleaseLineXRelease, Type.AutoReleaseLineYRelease }));
			}
		}
	}

	[Fact]
	public void ObstaclesGoWithTheirNeighboursAndPlatesLoseALifePerRelease()
	{
		Scene scene = Play.Painted(3);
		BlockManager board = scene.board;
		Play.RunOfThree(scene);
		// The Lock in the run has colour 2 so that the run still forms.
		Play.Put(scene, 1, 4, Type.Lock, 2);
		Play.Put(scene, 1, 5, Type.Hinder, 0);
		// Side release spreads one step only: this chain touches no released block.
		Play.Put(scene, 1, 6, Type.Hinder, 0);
		Play.Put(scene, 3, 4, Type.Hinder2, 0);
		Play.Put(scene, 0, 3, Type.Hide, 0);
		Play.Put(scene, 2, 2, Type.Wall, 0);
		Play.Put(scene, 1, 2, Type.Hinder, 0);
		// Two plates, with lives 2 and 1, lie under the released row, so plateTotal is set to 2 to
		// match.
		board.blocks[4, 0].SetPlateLife(2);
		board.blocks[4, 2].SetPlateLife(1);
		board.plateTotal = 2;
		int fallsPastHide = board.blocks[2, 0].blockColor;
		int fallsPastWall = board.blocks[1, 2].blockColor;

		scene.Drag(2, 3, 2, 4);
		Play.Until(scene, () => board.comboCount > 0);

		// The lock is opened, not removed: column 1 of row 4 is a normal colour-2 block.
		Assert.Equal((Type.Normal, 2), ((Type)board.blocks[4, 1].type, board.blocks[4, 1].blockColor));
		Assert.NotEqual(Type.Hinder, (Type)board.blocks[5, 1].type);
		// The Hinder at (1, 5) touches the run and goes; those at (1, 6) and (1, 2) touch no
		// released block and stay, and the Hinder2 at (3, 4) drops to a Hinder.
		Assert.All(new[] { (1, 2), (1, 6), (3, 4) }, cell => Assert.Equal(Type.Hinder, (Type)board.blocks[cell.Item2, cell.Item1].type));
		// Blocks fall past a Hide and a Wall: the colour from above each ends below it while both
		// stay in place.
		Assert.Equal((Type.Hide, fallsPastHide), ((Type)board.blocks[3, 0].type, board.blocks[4, 0].blockColor));
		Assert.Equal((Type.Wall, fallsPastWall), ((Type)board.blocks[2, 2].type, board.blocks[3, 2].blockColor));
		// Each release takes one plate life; plateTotal falls only for the plate reaching zero,
		// from 2 to 1.
		Assert.Equal((1, 0, 1), (board.blocks[4, 0].plateLife, board.blocks[4, 2].plateLife, board.plateTotal));
		// Each broken thing shows its own explosion material: plate, Hinder, Hinder2 and Lock.
		Assert.Same(board.plateExplosionMaterial, board.blocks[4, 2].plateExplosion.renderer.material);
		Assert.Same(board.hinderExplosionMaterial, board.blocks[5, 1].plateExplosion.renderer.material);
		Assert.Same(board.hinder2ExplosionMaterial, board.blocks[4, 3].plateExplosion.renderer.material);
		Assert.Same(board.lockExplosionMaterial, board.blocks[4, 1].plateExplosion.renderer.material);

		// The cell under the chain at row 2 can only be filled by a block sliding in diagonally.
		scene.Settle();
		Assert.DoesNotContain(board.blocks.Cast<Block>(), block => (Type)block.type == Type.Empty);
	}

	[Fact]
	public void ClearBlocksLeaveAtTheBottomAndNewOnesComeUpToTheMaximumUntilTheQuotasAreMet()
	{
		Scene scene = Play.Start(3);
		BlockManager board = scene.board;
		Func<HashSet<(int, int)>> clearBlocks = () => Play.Cells(scene, block => (Type)block.type == Type.Clear);
		// Stage 3's layout starts with clear blocks at columns 0, 3 and 6 of row 0.
		Assert.Equal(new HashSet<(int, int)> { (0, 0), (3, 0), (6, 0) }, clearBlocks());

		// The two column releases take columns 0 and 3 and the clear blocks at their tops.
		Play.Put(scene, 0, 8, Type.AutoReleaseLineYRelease, 1);
		Play.Put(scene, 3, 8, Type.AutoReleaseLineYRelease, 1);
		board.judgeFlag = true;
		scene.Settle();

		Assert.Equal(new HashSet<(int, int)> { (0, 0), (6, 0) }, clearBlocks());
		// After the fall clear blocks stand at (0, 0) and (6, 0), with two counted as present and
		// three made of kinds A and B.
		Assert.Equal((2, 3), (board.clearBlockExist, board.clearBlockAExist + board.clearBlockBExist));

		// Swapping two same-colour blocks releases all the rest: both clear blocks land and leave,
		// the last quota's block comes in, and refills after it make no more and count none.
		Play.Put(scene, 4, 4, Type.SameColorRelease, 0);
		Play.Put(scene, 4, 5, Type.SameColorRelease, 0);
		scene.Drag(4, 4, 4, 5);
		scene.Settle();

		// Five clear blocks are counted in all, and the count present matches the board.
		Assert.Equal(5, board.clearBlockAExist + board.clearBlockBExist + board.clearBlockCExist);
		Assert.Equal(clearBlocks().Count, board.clearBlockExist);
	}

	[Fact]
	public void TheGaugeCountsDownAndAnAddTimeBlockGivesItsBonus()
	{
		// With addTimeBlockProbability at 100, every new block is expected to be an add-time
		// block.
		Scene scene = Play.Painted(3, addTimeProbability: 100);
		BlockManager board = scene.board;
		Play.RunOfThree(scene);
		Play.Put(scene, 1, 4, Type.AddTime, 2);
		scene.gauge.restTime = 50;

		scene.Drag(2, 3, 2, 4);
		Play.Until(scene, () => board.comboCount > 0);

		// The add-time block in the run adds 20 to 50; at most 0.1 seconds has run since.
		Assert.InRange(scene.gauge.restTime, 69.9f, 70f);
		// The three refilled cells at the top of the cleared columns are all add-time blocks.
		Assert.All(new[] { 0, 1, 2 }, x => Assert.Equal(Type.AddTime, (Type)board.blocks[0, x].type));
		scene.Frame();
		// The label shows the +20 on the next frame and is empty again three seconds later while
		// the gauge keeps counting down.
		Assert.Contains(">+20<", scene.gauge.addTimeLabel.text);
		scene.Wait(3);
		Assert.True(scene.gauge.restTime < 70);
		Assert.Equal(string.Empty, scene.gauge.addTimeLabel.text);
	}

	[Fact]
	public void TheHintShowsAfterIdleSecondsAndABoardWithNoMoveIsRecoloured()
	{
		// No reserve: the painted board has no move at all.
		Scene scene = Play.Painted(5, false);
		BlockManager board = scene.board;
		scene.Drag(8, 0, 7, 0);
		scene.Settle();
		// With no move the board is recoloured: some cell leaves the painted pattern, every block
		// plays its particle, and no run of five is left.
		Assert.Contains(board.blocks.Cast<Block>(), block => block.blockColor != (block.indexX + 2 * block.indexY) % 5);
		Assert.All(board.blocks.Cast<Block>(), block => Assert.True(block.particle.playCount > 0));
		Assert.True(LongestRun(board) < 5);

		scene = Play.Painted(5, false);
		board = scene.board;
		for(int x = 0; x < 4; ++ x)
		{
			Play.Put(scene, x, 4, Type.Normal, 1);
		}
		// Colour 1 on four cells of row 4 and on (4, 3) leaves one move, dragging (4, 3) down onto
		// (4, 4).
		Play.Put(scene, 4, 3, Type.Normal, 1);
		scene.Drag(8, 0, 7, 0);
		scene.Settle();
		Assert.False(board.hintMark.gameObject.activeSelf);
		scene.Wait(board.hintTime);

		Assert.True(board.hintMark.gameObject.activeSelf);
		// After hintTime idle seconds the hint shows that move's two blocks, (4, 4) then (4, 3).
		Assert.Equal((board.blocks[4, 4], board.blocks[3, 4]), (board.hintBlockA, board.hintBlockB));
		Assert.Equal(new Vector3(40, -35, -10), board.hintMark.transform.localPosition);
	}

	[Fact]
	public void APlainAttributeMakesAPlainBlock()
	{
		Block.Attribute plain = Play.Start().board.blockAttributeList[(int)Type.Normal];

		Assert.True(plain.sameCheckFlag && plain.fallFlag && plain.swapPossible && plain.releasePossible);
		// releaseChangeType is -1, the value of a plain block's attribute.
		Assert.Equal(-1, plain.releaseChangeType);
		// Above 9, no row or column can hold a run long enough to make a special.
		Assert.True(plain.specialCreateSameX > 9 && plain.specialCreateSameY > 9);
		Assert.False(plain.autoRelease || plain.lineXReleaseFlag || plain.lineYReleaseFlag || plain.nineReleaseFlag || plain.sameColorReleaseFlag || plain.specialCreateCross);
	}

	[Fact]
	public void AColourBeyondATypesSpriteListShowsItsLastSpriteAndReleases()
	{
		Scene scene = Play.Painted();
		Block sameColour = Play.Put(scene, 4, 4, Type.SameColorRelease, 3);
		Block clear = Play.Put(scene, 2, 2, Type.Clear, 4);
		// Colour 3 is shown as the one SameColorRelease sprite, and colour 4, past the clear
		// sprites, as the last of them.
		Assert.Equal(scene.board.spriteNameSameColorRelease, sameColour.sprite.spriteName);
		Assert.Equal(scene.board.spriteNamesClearBlock.Last(), clear.sprite.spriteName);

		Play.Put(scene, 0, 4, Type.AutoReleaseLineXRelease, 0);
		scene.board.judgeFlag = true;
		scene.Settle();

		// Row 4's release takes the odd-coloured block as well.
		Assert.NotEqual(Type.SameColorRelease, (Type)scene.board.blocks[4, 4].type);
	}

	[Fact]
	public void TheCountersAreBackAtZeroSoonAfterAChainedWave()
	{
		Scene scene = Play.Painted();
		BlockManager board = scene.board;
		Play.Put(scene, 0, 4, Type.AutoReleaseLineXRelease, 0);
		Play.Put(scene, 6, 4, Type.LineYRelease, 0);
		Play.Put(scene, 6, 1, Type.CrossRelease, 0);
		board.judgeFlag = true;
		Play.Wave(scene);

		// Row 4 reaches LineY at (6, 4), column 6 reaches Cross at (6, 1): 9 + 8 + 8 cells, after
		// the shared cells, make 25.
		Assert.Equal(25, board.releaseTotal);
		// Within 2.5 seconds: sooner than either fallback would force the counters.
		Play.Until(scene, () => scene.AtRest, 150);
		Assert.Equal((0, 0, 0, 0), (board.swapTotal, board.fallTotal, board.releaseTotal, board.releaseFinish));
	}

	[Fact]
	public void ABombGoesOffTwiceAndTheSecondWaveRaisesThePitch()
	{
		Scene scene = Play.Painted();
		BlockManager board = scene.board;
		Play.Put(scene, 4, 4, Type.Bomb, 0);
		Play.Put(scene, 0, 4, Type.AutoReleaseLineXRelease, 0);
		board.judgeFlag = true;

		// The first wave sets off the bomb's square; the bomb stays as an AutoReleaseBomb.
		Assert.Superset(Play.Square(4, 4, 1), Play.Wave(scene));
		Play.Until(scene, () => board.comboCount > 0);
		// The cell below was released too, so the bomb has dropped into it.
		(int x, int y) = Assert.Single(Play.Cells(scene, block => (Type)block.type == Type.AutoReleaseBomb));
		Assert.Superset(Play.Square(x, y, 1), Play.Wave(scene));
		Play.Until(scene, () => board.comboCount > 1);
		// The second combo plays the release sound at 0.9, up from 0.8 for the first.
		Assert.Equal(0.9f, board.releaseSound.pitch, 3);
	}
}
