/*
 * Reads one level's text asset from Resources and fills a LevelData with what it holds. The text
 * first loses its spaces and carriage returns, then is cut into sections, each wrapped by a pair
 * of identical markers such as [config]...[config]. CheckTextContentField does that cut at every
 * depth, and the Deal* methods read each section's own nested markers. Scalar values go through
 * int.Parse, while the grid, list and road blocks of the screen and guide sections go through the
 * Set* helpers, which expect each marker on its own line. Only after every section is read does
 * LoadLevelData derive the target list and the per-point road directions from the parsed data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelDataReader
{
	public LevelDataReader()
	{
	}

	/// <summary>
	/// Replaces the caller's reference rather than filling the object passed in: it becomes null
	/// when no asset exists for the level, otherwise a fresh LevelData. Every section is optional,
	/// and a missing one leaves the matching LevelData members at whatever LevelData initializes
	/// them to.
	/// </summary>
	public void LoadLevelData(int level, ref LevelData levelData)
	{
		// Level 42 becomes "000042", then "000_042" after the underscore is inserted at index 3,
		// so the asset path is Levels/level_000_042.
		string levelNumber = level.ToString("D6");
		levelNumber = levelNumber.Insert(3, "_");
		string fileName = "level_" + levelNumber;
		string path = "Levels/" + fileName;
		TextAsset textAsset = Resources.Load(path) as TextAsset;
		// Resources.Load returns null when nothing is at the path, and the as cast gives null when
		// the asset is not a TextAsset; either way the load ends with levelData set to null.
		if (textAsset == null)
		{
			levelData = null;
			return;
		}
		levelData = new LevelData();
		// Removing spaces and \r lets the exact marker searches below match, and leaves lines
		// separated by \n only, which is what the Set* helpers split on.
		string levelText = textAsset.text.Replace(" ", string.Empty).Replace("\r", string.Empty);
		string field = "[config]";
		string section = this.CheckTextContentField(level, levelText, field);
		if (section != null)
		{
			this.DealConfigContent(level, section, ref levelData);
		}
		field = "[weight]";
		section = this.CheckTextContentField(level, levelText, field);
		if (section != null)
		{
			this.DealWeightContent(level, section, ref levelData);
		}
		field = "[radio]";
		section = this.CheckTextContentField(level, levelText, field);
		if (section != null)
		{
			this.DealProbContent(level, section, ref levelData);
		}
		field = "[target]";
		section = this.CheckTextContentField(level, levelText, field);
		if (section != null)
		{
			this.DealTargetContent(level, section, ref levelData);
		}
		field = "[screen]";
		section = this.CheckTextContentField(level, levelText, field);
		if (section != null)
		{
			this.DealScreenContent(level, section, ref levelData);
		}
		field = "[guide]";
		section = this.CheckTextContentField(level, levelText, field);
		if (section != null)
		{
			this.DealGuideContent(level, section, ref levelData);
		}
		// These two calls run last because they read what the sections above produced. Targets
		// need the [target] counts plus the [screen] map and layers, and roads need the RoadDic
		// built from [screen].
		this.InitLevelTargets(ref levelData);
		this.InitLevelRoads(ref levelData);
	}

	/// <summary>
	/// Returns the text between the first and last occurrences of field, or null. For "[a]5[a]" the
	/// first index is 0 and the last is 4; since 4 &gt; 3, Substring(3, 1) yields "5". A marker
	/// that appears only once gives equal indexes and logs a warning, and so do two adjacent
	/// markers. Other copies of the same marker lying between the outer pair end up inside the
	/// result.
	/// </summary>
	private string CheckTextContentField(int level, string text, string field)
	{
		int firstIndex = text.IndexOf(field);
		int lastIndex = text.LastIndexOf(field);
		// IndexOf and LastIndexOf are both -1 exactly when the marker is absent, so either test
		// alone detects that case.
		if (firstIndex == -1 || lastIndex == -1)
		{
			return null;
		}
		if (lastIndex > field.Length + firstIndex)
		{
			string value = text.Substring(firstIndex + field.Length, lastIndex - field.Length - firstIndex);
			if (!value.Equals(string.Empty))
			{
				return value;
			}
			Debug.LogWarning("等级" + level + " 关卡文本" + text + "中字段" + field + " 没有赋值");
			return null;
		}
		else
		{
			Debug.LogWarning("等级" + level + " 关卡文本" + text + "中字段" + field + " 没有赋值");
		}
		return null;
	}

	/// <summary>
	/// Fills the scalar level settings. A value that int.Parse cannot read throws FormatException,
	/// which aborts the whole load. Missing moves and time values log an error, but parsing
	/// continues and those members keep their existing values.
	/// </summary>
	private void DealConfigContent(int level, string configCon, ref LevelData levelData)
	{
		string rowCount = this.CheckTextContentField(level, configCon, "[row_count]");
		if (rowCount != null)
		{
			levelData.row = int.Parse(rowCount);
		}
		string columnCount = this.CheckTextContentField(level, configCon, "[column_count]");
		if (columnCount != null)
		{
			levelData.col = int.Parse(columnCount);
		}
		string colorCount = this.CheckTextContentField(level, configCon, "[color_count]");
		if (colorCount != null)
		{
			levelData.color = int.Parse(colorCount);
		}
		string movesTotal = this.CheckTextContentField(level, configCon, "[moves_total]");
		if (movesTotal != null)
		{
			levelData.moves = int.Parse(movesTotal);
		}
		else
		{
			Debug.LogError("[moves_total]字段须配置值");
		}
		string timeTotal = this.CheckTextContentField(level, configCon, "[time_total]");
		if (timeTotal != null)
		{
			levelData.timer = int.Parse(timeTotal);
		}
		else
		{
			Debug.LogError("[time_total]字段须配置值");
		}
		string hard = this.CheckTextContentField(level, configCon, "[hard]");
		if (hard != null)
		{
			levelData.hard = int.Parse(hard);
		}
		string toolUse3 = CheckTextContentField(level, configCon, "[tool_use_3]");
		if (toolUse3 != null)
		{
			levelData.hamerUseLimit = int.Parse(toolUse3);
		}
		string toolUse4 = CheckTextContentField(level, configCon, "[tool_use_4]");
		if (toolUse4 != null)
		{
			levelData.bombUseLimit = int.Parse(toolUse4);
		}
		string toolUse5 = CheckTextContentField(level, configCon, "[tool_use_5]");
		if (toolUse5 != null)
		{
			levelData.ballUseLimit = int.Parse(toolUse5);
		}
		string turntablePrize = this.CheckTextContentField(level, configCon, "[turntable_prize]");
		if (turntablePrize != null)
		{
			levelData.turntablePrizeID = int.Parse(turntablePrize);
		}
		string evaluateStart = this.CheckTextContentField(level, configCon, "[evaluate_start]");
		if (evaluateStart != null)
		{
			levelData.evaluateStart = int.Parse(evaluateStart);
		}
	}

	/// <summary>
	/// Clears the butterfly weights, then adds keys 1 to 3 only for the markers that are present,
	/// so the dictionary may hold fewer than three entries.
	/// </summary>
	private void DealWeightContent(int level, string weightCon, ref LevelData levelData)
	{
		string butterfly1 = this.CheckTextContentField(level, weightCon, "[butterfly_1]");
		string butterfly2 = this.CheckTextContentField(level, weightCon, "[butterfly_2]");
		string butterfly3 = this.CheckTextContentField(level, weightCon, "[butterfly_3]");
		levelData.butterflyWeightDic.Clear();
		if (butterfly1 != null)
		{
			levelData.butterflyWeightDic.Add(1, int.Parse(butterfly1));
		}
		if (butterfly2 != null)
		{
			levelData.butterflyWeightDic.Add(2, int.Parse(butterfly2));
		}
		if (butterfly3 != null)
		{
			levelData.butterflyWeightDic.Add(3, int.Parse(butterfly3));
		}
	}

	/// <summary>
	/// Each dictionary is cleared, then filled over a fixed key range. Color keys 0 to 5 always get
	/// an entry, defaulting to 6 when the marker is missing. The other ranges (random color 0 to 5,
	/// butterfly 0 to 5, moves timer bomb 1 to 35, move stone 1 to 2, fruit 18 to 19) hold only the
	/// keys whose marker is present.
	/// </summary>
	private void DealProbContent(int level, string probCon, ref LevelData levelData)
	{
		levelData.colorProbDic.Clear();
		for (int i = 0; i < 6; i++)
		{
			string colorProb = this.CheckTextContentField(level, probCon, "[radio_color_" + i + "]");
			if (colorProb != null)
			{
				levelData.colorProbDic.Add(i, int.Parse(colorProb));
			}
			else
			{
				levelData.colorProbDic.Add(i, 6);
			}
		}
		levelData.randColorProbDic.Clear();
		for (int j = 0; j < 6; j++)
		{
			string randomColorProb = this.CheckTextContentField(level, probCon, "[radio_randomColor_" + j + "]");
			if (randomColorProb != null)
			{
				levelData.randColorProbDic.Add(j, int.Parse(randomColorProb));
			}
		}
		levelData.butterflyProbDic.Clear();
		for (int k = 0; k < 6; k++)
		{
			string butterflyProb = CheckTextContentField(level, probCon, "[radio_butterfly_" + k + "]");
			if (butterflyProb != null)
			{
				levelData.butterflyProbDic.Add(k, int.Parse(butterflyProb));
			}
		}
		levelData.movesTimerProbDic.Clear();
		for (int l = 1; l <= 35; l++)
		{
			string movesTimerBombProb = CheckTextContentField(level, probCon, "[radio_movesTimerBomb_" + l + "]");
			if (movesTimerBombProb != null)
			{
				levelData.movesTimerProbDic.Add(l, int.Parse(movesTimerBombProb));
			}
		}
		levelData.moveStoneProbDic.Clear();
		for (int m = 1; m <= 2; m++)
		{
			string moveStoneProb = CheckTextContentField(level, probCon, "[radio_moveStone_" + m + "]");
			if (moveStoneProb != null)
			{
				levelData.moveStoneProbDic.Add(m, int.Parse(moveStoneProb));
			}
		}
		levelData.fruitsProbDic.Clear();
		for (int n = 18; n <= 19; n++)
		{
			string fruitProb = CheckTextContentField(level, probCon, "[radio_fruit_" + n + "]");
			if (fruitProb != null)
			{
				levelData.fruitsProbDic.Add(n, int.Parse(fruitProb));
			}
		}
		string addMovesProb = this.CheckTextContentField(level, probCon, "[radio_addMovesColor]");
		if (addMovesProb != null)
		{
			levelData.addMovesProb = int.Parse(addMovesProb);
		}
		string addTimeProb = this.CheckTextContentField(level, probCon, "[radio_addTimeColor]");
		if (addTimeProb != null)
		{
			levelData.addTimeProb = int.Parse(addTimeProb);
		}
		string rowToolProb = this.CheckTextContentField(level, probCon, "[radio_rowTool]");
		if (rowToolProb != null)
		{
			levelData.rowToolProb = int.Parse(rowToolProb);
		}
		string colToolProb = this.CheckTextContentField(level, probCon, "[radio_colTool]");
		if (colToolProb != null)
		{
			levelData.colToolProb = int.Parse(colToolProb);
		}
		string bombToolProb = this.CheckTextContentField(level, probCon, "[radio_bombTool]");
		if (bombToolProb != null)
		{
			levelData.bombToolProb = int.Parse(bombToolProb);
		}
		string ballToolProb = this.CheckTextContentField(level, probCon, "[radio_ballTool]");
		if (ballToolProb != null)
		{
			levelData.ballToolProb = int.Parse(ballToolProb);
		}
	}

	/// <summary>
	/// Reads the per-kind target counts. The color, butterfly, fruit and star dictionaries get an
	/// entry for every key in their range, with 0 when the marker is absent. InitLevelTargets later
	/// skips zero entries, so a missing marker adds no target of that kind.
	/// </summary>
	private void DealTargetContent(int level, string targetCon, ref LevelData levelData)
	{
		string scoreTarget = this.CheckTextContentField(level, targetCon, "[target_score]");
		if (scoreTarget != null)
		{
			levelData.scoreTarget = int.Parse(scoreTarget);
		}
		string stoneTarget = this.CheckTextContentField(level, targetCon, "[target_stone]");
		if (stoneTarget != null)
		{
			levelData.stoneTarget = int.Parse(stoneTarget);
		}
		string moveStoneTarget = this.CheckTextContentField(level, targetCon, "[target_movestone]");
		if (moveStoneTarget != null)
		{
			levelData.moveStoneTarget = int.Parse(moveStoneTarget);
		}
		string commonStoneTarget = this.CheckTextContentField(level, targetCon, "[target_commonstone]");
		if (commonStoneTarget != null)
		{
			levelData.commonStoneTarget = int.Parse(commonStoneTarget);
		}
		string strongStoneTarget = this.CheckTextContentField(level, targetCon, "[target_strongstone]");
		if (strongStoneTarget != null)
		{
			levelData.strongStoneTarget = int.Parse(strongStoneTarget);
		}
		string lockTarget = this.CheckTextContentField(level, targetCon, "[target_lock]");
		if (lockTarget != null)
		{
			levelData.lockTarget = int.Parse(lockTarget);
		}
		string oilTarget = this.CheckTextContentField(level, targetCon, "[target_oil]");
		if (oilTarget != null)
		{
			levelData.oilTarget = int.Parse(oilTarget);
		}
		string virusTarget = this.CheckTextContentField(level, targetCon, "[target_virus]");
		if (virusTarget != null)
		{
			levelData.virusTarget = int.Parse(virusTarget);
		}
		string iceTarget = this.CheckTextContentField(level, targetCon, "[target_ice]");
		if (iceTarget != null)
		{
			levelData.iceTarget = int.Parse(iceTarget);
		}
		string iceBearTarget = this.CheckTextContentField(level, targetCon, "[target_ice_bear]");
		if (iceBearTarget != null)
		{
			levelData.iceBearTarget = int.Parse(iceBearTarget);
		}
		levelData.colorTargetDic.Clear();
		for (int i = 0; i < 6; i++)
		{
			string colorTarget = this.CheckTextContentField(level, targetCon, "[target_color_" + i + "]");
			if (colorTarget != null)
			{
				levelData.colorTargetDic.Add(i, int.Parse(colorTarget));
			}
			else
			{
				levelData.colorTargetDic.Add(i, 0);
			}
		}
		levelData.butterflyTargetDic.Clear();
		for (int j = 0; j < 6; j++)
		{
			string butterflyTarget = this.CheckTextContentField(level, targetCon, "[target_butterfly_" + j + "]");
			if (butterflyTarget != null)
			{
				levelData.butterflyTargetDic.Add(j, int.Parse(butterflyTarget));
			}
			else
			{
				levelData.butterflyTargetDic.Add(j, 0);
			}
		}
		levelData.fruitTargetDic.Clear();
		for (int k = 18; k <= 19; k++)
		{
			string fruitTarget = this.CheckTextContentField(level, targetCon, "[target_fruit_" + k + "]");
			if (fruitTarget != null)
			{
				levelData.fruitTargetDic.Add(k, int.Parse(fruitTarget));
			}
			else
			{
				levelData.fruitTargetDic.Add(k, 0);
			}
		}
		levelData.starsTargetDic.Clear();
		for (int l = 1; l <= 3; l++)
		{
			// The markers are [target_score_star1] to [target_score_star3], keyed 1 to 3.
			string starTarget = this.CheckTextContentField(level, targetCon, "[target_score_star" + l + "]");
			if (starTarget != null)
			{
				levelData.starsTargetDic.Add(l, int.Parse(starTarget));
			}
			else
			{
				levelData.starsTargetDic.Add(l, 0);
			}
		}
	}

	/// <summary>
	/// Assigns a roadDir to each point of each road from the positions of its neighbors in the
	/// list. Roads with fewer than two points are only logged. Points that do not line up in a row
	/// or column with their neighbors keep their existing roadDir.
	/// </summary>
	private void InitLevelRoads(ref LevelData curLevelData)
	{
		if (curLevelData.RoadDic == null || curLevelData.RoadDic.Count == 0)
		{
			return;
		}
		foreach (Road road in curLevelData.RoadDic.Values)
		{
			if (road.roadPointList == null || road.roadPointList.Count < 2)
			{
				Debug.Log("当前一条轨道配置数据不对");
			}
			else
			{
				RoadPoint roadPoint = null;
				RoadPoint roadPoint2 = null;
				RoadPoint roadPoint3 = null;
				// With two points, both get the same code from the line between them. Same column
				// gives 1 when the row increases toward the second point and 0 when it decreases;
				// same row gives 3 when the column increases and 2 when it decreases. Identical
				// points get nothing.
				if (road.roadPointList.Count == 2)
				{
					roadPoint = road.roadPointList[0];
					roadPoint2 = road.roadPointList[1];
					if (roadPoint.col == roadPoint2.col)
					{
						if (roadPoint.row < roadPoint2.row)
						{
							roadPoint.roadDir = 1;
							roadPoint2.roadDir = 1;
						}
						else if (roadPoint.row > roadPoint2.row)
						{
							roadPoint.roadDir = 0;
							roadPoint2.roadDir = 0;
						}
					}
					else if (roadPoint.row == roadPoint2.row)
					{
						if (roadPoint.col < roadPoint2.col)
						{
							roadPoint.roadDir = 3;
							roadPoint2.roadDir = 3;
						}
						else if (roadPoint.col > roadPoint2.col)
						{
							roadPoint.roadDir = 2;
							roadPoint2.roadDir = 2;
						}
					}
				}
				else if (road.roadPointList.Count > 2)
				{
					// Every interior point is set from its predecessor and successor; the two ends
					// are handled after the loop.
					for (int i = 1; i < road.roadPointList.Count - 1; i++)
					{
						roadPoint = road.roadPointList[i - 1];
						roadPoint2 = road.roadPointList[i];
						roadPoint3 = road.roadPointList[i + 1];
						this.SetRoad2Dir(roadPoint, roadPoint2, roadPoint3);
					}
					RoadPoint firstPoint = road.roadPointList[0];
					RoadPoint secondPoint = road.roadPointList[1];
					RoadPoint beforeLastPoint = road.roadPointList[road.roadPointList.Count - 2];
					RoadPoint lastPoint = road.roadPointList[road.roadPointList.Count - 1];
					// When the last point sits next to the first, the road is treated as a closed
					// loop. The last point uses the first as its successor, and the first uses the
					// last as its predecessor, so both ends get the same kind of codes as interior
					// points.
					if (this.IsNeighbor(firstPoint, lastPoint))
					{
						this.SetRoad2Dir(beforeLastPoint, lastPoint, firstPoint);
						this.SetRoad2Dir(lastPoint, firstPoint, secondPoint);
					}
					else
					{
						// Open road: the first point takes the straight code for the step toward
						// the second point.
						if (firstPoint.row == secondPoint.row)
						{
							if (firstPoint.col < secondPoint.col)
							{
								firstPoint.roadDir = 3;
							}
							else if (firstPoint.col > secondPoint.col)
							{
								firstPoint.roadDir = 2;
							}
						}
						else if (firstPoint.col == secondPoint.col)
						{
							if (firstPoint.row < secondPoint.row)
							{
								firstPoint.roadDir = 1;
							}
							else if (firstPoint.row > secondPoint.row)
							{
								firstPoint.roadDir = 0;
							}
						}
						// The comparison is reversed here, so the last point takes the code for
						// arriving from the point before it. For (2,1) followed by (2,2),
						// lastPoint.col is greater and it gets 3, the same code the first point
						// would get for a step of increasing column.
						if (lastPoint.row == beforeLastPoint.row)
						{
							if (lastPoint.col < beforeLastPoint.col)
							{
								lastPoint.roadDir = 2;
							}
							else if (lastPoint.col > beforeLastPoint.col)
							{
								lastPoint.roadDir = 3;
							}
						}
						else if (lastPoint.col == beforeLastPoint.col)
						{
							if (lastPoint.row < beforeLastPoint.row)
							{
								lastPoint.roadDir = 0;
							}
							else if (lastPoint.row > beforeLastPoint.row)
							{
								lastPoint.roadDir = 1;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets the code of the middle point road2 from the step into it and the step out of it. A
	/// straight run uses the same 0 to 3 codes as the two-point case. A turn whose incoming step
	/// runs along a column and whose outgoing step runs along a row gives 4 to 7; a row step
	/// followed by a column step gives 8 to 11. Example: (0,0), (1,0), (1,1) has equal columns, a
	/// rising row and then a rising column, so road2 gets 7. Any other layout leaves road2
	/// unchanged.
	/// </summary>
	private void SetRoad2Dir(RoadPoint road1, RoadPoint road2, RoadPoint road3)
	{
		if (road1.col == road2.col && road2.col == road3.col)
		{
			if (road1.row < road3.row)
			{
				road2.roadDir = 1;
			}
			else if (road1.row > road3.row)
			{
				road2.roadDir = 0;
			}
		}
		else if (road1.row == road2.row && road2.row == road3.row)
		{
			if (road1.col < road3.col)
			{
				road2.roadDir = 3;
			}
			else if (road1.col > road3.col)
			{
				road2.roadDir = 2;
			}
		}
		else if (road1.col == road2.col)
		{
			if (road1.row < road2.row)
			{
				if (road2.row == road3.row)
				{
					if (road2.col < road3.col)
					{
						road2.roadDir = 7;
					}
					else if (road2.col > road3.col)
					{
						road2.roadDir = 6;
					}
				}
			}
			else if (road1.row > road2.row && road2.row == road3.row)
			{
				if (road2.col < road3.col)
				{
					road2.roadDir = 5;
				}
				else if (road2.col > road3.col)
				{
					road2.roadDir = 4;
				}
			}
		}
		else if (road1.row == road2.row)
		{
			if (road1.col < road2.col)
			{
				if (road2.col == road3.col)
				{
					if (road2.row < road3.row)
					{
						road2.roadDir = 11;
					}
					else if (road2.row > road3.row)
					{
						road2.roadDir = 10;
					}
				}
			}
			else if (road1.col > road2.col && road2.col == road3.col)
			{
				if (road2.row < road3.row)
				{
					road2.roadDir = 9;
				}
				else if (road2.row > road3.row)
				{
					road2.roadDir = 8;
				}
			}
		}
	}

	/// <summary>
	/// Identical points give a sum of 0 and diagonal points a sum of 2, so neither counts as a
	/// neighbor.
	/// </summary>
	private bool IsNeighbor(RoadPoint road1, RoadPoint road2)
	{
		bool result = false;
		// This is true when the row or the column differs by exactly one and the other is the same.
		if (Mathf.Abs(road1.row - road2.row) + Mathf.Abs(road1.col - road2.col) == 1)
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Rebuilds targetList from the parsed counts, adding a kind only when its count is non-zero.
	/// For stones, locks, oil and ice, the number actually placed on the board is used, and the
	/// configured count applies only when that board count is 0.
	/// </summary>
	private void InitLevelTargets(ref LevelData curLevelData)
	{
		curLevelData.targetList.Clear();
		if (curLevelData.colorTargetDic != null)
		{
			foreach (KeyValuePair<int, int> colorTarget in curLevelData.colorTargetDic)
			{
				if (colorTarget.Value != 0)
				{
					Target target = new Target();
					target.itemID = ItemID.Piece;
					target.color = colorTarget.Key;
					target.itemCount = colorTarget.Value;
					curLevelData.targetList.Add(target);
				}
			}
		}
		if (curLevelData.butterflyTargetDic != null)
		{
			foreach (KeyValuePair<int, int> butterflyTarget in curLevelData.butterflyTargetDic)
			{
				if (butterflyTarget.Value != 0)
				{
					Target target = new Target();
					target.itemID = 22;
					target.color = butterflyTarget.Key;
					target.itemCount = butterflyTarget.Value;
					curLevelData.targetList.Add(target);
				}
			}
		}
		if (curLevelData.stoneTarget != 0)
		{
			Target target = new Target();
			target.itemID = 5;
			// Example: a [target_stone] of 3 with 5 matching symbols on playable cells gives
			// itemCount 5; with no matching symbols on the board it gives 3.
			int boardCount = this.ComputeObstacleNumber(ref curLevelData, target.itemID);
			target.itemCount = (boardCount == 0) ? curLevelData.stoneTarget : boardCount;
			curLevelData.targetList.Add(target);
		}
		if (curLevelData.moveStoneTarget != 0)
		{
			Target target = new Target();
			target.itemID = 6;
			target.itemCount = curLevelData.moveStoneTarget;
			curLevelData.targetList.Add(target);
		}
		if (curLevelData.commonStoneTarget != 0)
		{
			Target target = new Target();
			target.itemID = 7;
			int boardCount = this.ComputeObstacleNumber(ref curLevelData, target.itemID);
			target.itemCount = (boardCount == 0) ? curLevelData.commonStoneTarget : boardCount;
			curLevelData.targetList.Add(target);
		}
		if (curLevelData.strongStoneTarget != 0)
		{
			Target target = new Target();
			target.itemID = 9;
			int boardCount = this.ComputeObstacleNumber(ref curLevelData, target.itemID);
			target.itemCount = (boardCount == 0) ? curLevelData.strongStoneTarget : boardCount;
			curLevelData.targetList.Add(target);
		}
		if (curLevelData.lockTarget != 0)
		{
			Target target = new Target();
			target.itemID = ItemID.Lock;
			int boardCount = this.ComputeSpecialItemNumber(ref curLevelData, target.itemID);
			target.itemCount = (boardCount == 0) ? curLevelData.lockTarget : boardCount;
			curLevelData.targetList.Add(target);
		}
		if (curLevelData.oilTarget != 0)
		{
			Target target = new Target();
			target.itemID = 20;
			int boardCount = this.ComputeSpecialItemNumber(ref curLevelData, target.itemID);
			target.itemCount = (boardCount == 0) ? curLevelData.oilTarget : boardCount;
			curLevelData.targetList.Add(target);
		}
		if (curLevelData.virusTarget != 0)
		{
			Target target = new Target();
			target.itemID = ItemID.Virus;
			target.itemCount = curLevelData.virusTarget;
			curLevelData.targetList.Add(target);
		}
		if (curLevelData.fruitTargetDic != null)
		{
			foreach (KeyValuePair<int, int> fruitTarget in curLevelData.fruitTargetDic)
			{
				if (fruitTarget.Value != 0)
				{
					Target target = new Target();
					target.itemID = fruitTarget.Key;
					target.itemCount = fruitTarget.Value;
					curLevelData.targetList.Add(target);
				}
			}
		}
		// Ice and ice bear targets exclude each other. Only the one that is set while the other is
		// 0 is added, and when both are positive neither is added.
		if (curLevelData.iceTarget > 0 && curLevelData.iceBearTarget == 0)
		{
			Target target = new Target();
			target.itemID = 10;
			int boardCount = this.ComputeSpecialItemNumber(ref curLevelData, target.itemID);
			target.itemCount = (boardCount == 0) ? curLevelData.iceTarget : boardCount;
			curLevelData.targetList.Add(target);
		}
		else if (curLevelData.iceTarget == 0 && curLevelData.iceBearTarget > 0)
		{
			Target target = new Target();
			target.itemID = 100;
			target.itemCount = curLevelData.GetIceBearTargetCount();
			curLevelData.targetList.Add(target);
		}
		// A non-empty list zeroes scoreTarget, so a configured score goal survives only when no
		// other target was added.
		if (curLevelData.targetList.Count != 0)
		{
			curLevelData.scoreTarget = 0;
		}
	}

	/// <summary>
	/// Counts cells that are playable in the map ("1") and hold anything other than "0" in the
	/// layer chosen by itemID. Other item ids, or a missing layer, give 0. The loop bounds come
	/// from the layer, so the map must be at least that large. For an all-"1" 2×2 map and a lock
	/// layer of "10" and "01", the result is 2.
	/// </summary>
	private int ComputeSpecialItemNumber(ref LevelData curLevelData, int itemID)
	{
		int result = 0;
		string[,] array = null;
		if (itemID == ItemID.Lock)
		{
			array = curLevelData.lockLayerArr;
		}
		else if (itemID == 10)
		{
			array = curLevelData.iceLayerArr;
		}
		else if (itemID == 20)
		{
			array = curLevelData.oilLayerArr;
		}
		if (array != null)
		{
			for (int i = 0; i < array.GetLength(0); i++)
			{
				for (int j = 0; j < array.GetLength(1); j++)
				{
					if (curLevelData.map[i, j] == "1" && array[i, j] != "0")
					{
						result++;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Counts playable cells whose symbol matches itemID according to isTarget, skipping any cell
	/// that CheckMideaLayerOccupied reports as covered. A missing symbol layer gives 0, which makes
	/// InitLevelTargets fall back to the configured count.
	/// </summary>
	private int ComputeObstacleNumber(ref LevelData curLevelData, int itemID)
	{
		int result = 0;
		if (curLevelData.symbolLayerArr != null)
		{
			for (int i = 0; i < curLevelData.symbolLayerArr.GetLength(0); i++)
			{
				for (int j = 0; j < curLevelData.symbolLayerArr.GetLength(1); j++)
				{
					if (curLevelData.map[i, j] == "1")
					{
						if (!this.CheckMideaLayerOccupied(ref curLevelData, i, j))
						{
							if (this.isTarget(itemID, curLevelData.symbolLayerArr[i, j]))
							{
								result++;
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// A cell is occupied when the tool layer holds anything other than "0" there, or when a "p" in
	/// the pie layer sits at the cell, to its left, above it or above-left. A "p" at (2,3)
	/// therefore covers (2,3), (2,4), (3,3) and (3,4). The row &gt;= 1 and col &gt;= 1 checks keep
	/// the neighbor lookups inside the array.
	/// </summary>
	private bool CheckMideaLayerOccupied(ref LevelData curLevelData, int row, int col)
	{
		bool result = false;
		if (curLevelData == null)
		{
			return false;
		}
		if (curLevelData.toolLayerArr != null && curLevelData.toolLayerArr[row, col] != "0")
		{
			result = true;
		}
		if (curLevelData.pieLayerArr != null && (curLevelData.pieLayerArr[row, col] == "p" || (col >= 1 && curLevelData.pieLayerArr[row, col - 1] == "p") || (row >= 1 && curLevelData.pieLayerArr[row - 1, col] == "p") || (row >= 1 && col >= 1 && curLevelData.pieLayerArr[row - 1, col - 1] == "p")))
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Matches a symbol cell against an item id: 5 accepts C to G, 7 accepts B, and 9 accepts M or
	/// N. Any other id returns false.
	/// </summary>
	private bool isTarget(int itemID, string str)
	{
		bool result = false;
		if (itemID == 5)
		{
			if (str.Equals("C") || str.Equals("D") || str.Equals("E") || str.Equals("F") || str.Equals("G"))
			{
				result = true;
			}
		}
		else if (itemID == 7)
		{
			if (str.Equals("B"))
			{
				result = true;
			}
		}
		else if (itemID == 9 && (str.Equals("M") || str.Equals("N")))
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Each marker is first checked with CheckTextContentField for a non-empty block, then read
	/// again by a Set* helper that locates the same markers with a newline beside them. A block
	/// that is not parsed leaves its LevelData member unchanged. [symbol] and [tool] are
	/// comma-separated grids; the other grids take one character per cell.
	/// </summary>
	private void DealScreenContent(int level, string screenCon, ref LevelData levelData)
	{
		string mapText = CheckTextContentField(level, screenCon, "[map]");
		if (mapText != null)
		{
			SetTwoArrayValue(screenCon, "[map]", out levelData.map);
		}
		else
		{
			Debug.LogError("Error:[map]数据没配置");
		}
		string newText = CheckTextContentField(level, screenCon, "[new]");
		if (newText != null)
		{
			SetEnterOrEixtValue(screenCon, "[new]", out levelData.enterList);
		}
		string fromText = CheckTextContentField(level, screenCon, "[from]");
		if (fromText != null)
		{
			SetFromOrBarValue(screenCon, "[from]", out levelData.gateWayList);
		}
		string exitText = CheckTextContentField(level, screenCon, "[exit]");
		if (exitText != null)
		{
			SetEnterOrEixtValue(screenCon, "[exit]", out levelData.exitList);
		}
		string barText = CheckTextContentField(level, screenCon, "[bar]");
		if (barText != null)
		{
			SetFromOrBarValue(screenCon, "[bar]", out levelData.barList);
		}
		string roadText = CheckTextContentField(level, screenCon, "[road]");
		if (roadText != null)
		{
			SetRoadValue(screenCon, "[road]", out levelData.RoadDic);
		}
		string iceText = CheckTextContentField(level, screenCon, "[ice]");
		if (iceText != null)
		{
			SetTwoArrayValue(screenCon, "[ice]", out levelData.iceLayerArr);
		}
		string iceBearText = CheckTextContentField(level, screenCon, "[ice_bear]");
		if (iceBearText != null)
		{
			SetTwoArrayValue(screenCon, "[ice_bear]", out levelData.iceBearLayerArr);
		}
		string symbolText = CheckTextContentField(level, screenCon, "[symbol]");
		if (symbolText != null)
		{
			SetTwoArrayValue(screenCon, "[symbol]", out levelData.symbolLayerArr, true);
		}
		else
		{
			Debug.LogError("Error:[symbol]数据没配置");
		}
		string toolText = CheckTextContentField(level, screenCon, "[tool]");
		if (toolText != null)
		{
			SetTwoArrayValue(screenCon, "[tool]", out levelData.toolLayerArr, true);
		}
		string pieText = CheckTextContentField(level, screenCon, "[pie]");
		if (pieText != null)
		{
			SetTwoArrayValue(screenCon, "[pie]", out levelData.pieLayerArr);
		}
		string lockText = CheckTextContentField(level, screenCon, "[lock]");
		if (lockText != null)
		{
			SetTwoArrayValue(screenCon, "[lock]", out levelData.lockLayerArr);
		}
		string oilText = CheckTextContentField(level, screenCon, "[oil]");
		if (oilText != null)
		{
			SetTwoArrayValue(screenCon, "[oil]", out levelData.oilLayerArr);
		}
	}

	/// <summary>
	/// [descr_img] is kept as text and the other scalars go through int.Parse. [ref_pos] becomes a
	/// single SquareData, and [mark_square] becomes a one-character-per-cell grid.
	/// </summary>
	private void DealGuideContent(int level, string guideCon, ref LevelData levelData)
	{
		string enable = CheckTextContentField(level, guideCon, "[enable]");
		if (enable != null)
		{
			levelData.guideEnable = int.Parse(enable);
		}
		string descrText = CheckTextContentField(level, guideCon, "[descr_text]");
		if (descrText != null)
		{
			levelData.guideText = int.Parse(descrText);
		}
		string markTool = CheckTextContentField(level, guideCon, "[mark_tool]");
		if (markTool != null)
		{
			levelData.guideSknapTool = int.Parse(markTool);
		}
		string descrImg = CheckTextContentField(level, guideCon, "[descr_img]");
		if (descrImg != null)
		{
			levelData.guideImg = descrImg;
		}
		string refPos = CheckTextContentField(level, guideCon, "[ref_pos]");
		if (refPos != null)
		{
			SetRefPosSquare(guideCon, "[ref_pos]", out levelData.guideRefPosSquare);
		}
		string markSquare = CheckTextContentField(level, guideCon, "[mark_square]");
		if (markSquare != null)
		{
			SetTwoArrayValue(guideCon, "[mark_square]", out levelData.guideSquareMap);
		}
	}

	/// <summary>
	/// Takes the block between "atr\n" and "\natr" and expects exactly one line. The row is read
	/// from character 0 and the column from character 2, so "3,5" gives row 3 and column 5, and
	/// only single-digit values fit. More than one line logs an error and leaves variable null.
	/// </summary>
	private void SetRefPosSquare<T>(string content, string atr, out T variable) where T : SquareData, new()
	{
		variable = null;
		int openIndex = 0;
		int closeIndex = 0;
		openIndex = content.IndexOf(atr + "\n");
		closeIndex = content.LastIndexOf("\n" + atr);
		// The start index skips the marker and its newline, and the length drops the marker and
		// both newlines. With "[p]\n3,5\n[p]", openIndex is 0 and closeIndex is 7, so Substring(4,
		// 3) is "3,5".
		string text = content.Substring(openIndex + atr.Length + 1, closeIndex - atr.Length - 1 - openIndex);
		string[] array = text.Split(new char[]
		{
			'\n'
		});
		if (array.Length == 1)
		{
			variable = Activator.CreateInstance<T>();
			variable.row = int.Parse(array[0][0].ToString());
			variable.col = int.Parse(array[0][2].ToString());
		}
		else
		{
			Debug.LogError("弹框位置初始化的参照格子只能有1个");
		}
	}

	/// <summary>
	/// Builds roads numbered from 1. A blank line starts a new road, and a three-character line
	/// "r,c" adds a point to the current road, first creating road 1 if no road exists yet. Lines
	/// of any other length are skipped. For "0,0\n0,1\n\n2,2\n2,3", road 1 gets (0,0),(0,1) and
	/// road 2 gets (2,2),(2,3). Two blank lines in a row leave an empty road, which InitLevelRoads
	/// logs.
	/// </summary>
	private void SetRoadValue(string content, string atr, out Dictionary<int, Road> variable)
	{
		variable = null;
		int openIndex = 0;
		int closeIndex = 0;
		openIndex = content.IndexOf(atr + "\n");
		closeIndex = content.LastIndexOf("\n" + atr);
		// A negative length, as when no "\natr" is found, leaves variable null.
		if (closeIndex - atr.Length - 1 - openIndex < 0)
		{
			return;
		}
		string text = content.Substring(openIndex + atr.Length + 1, closeIndex - atr.Length - 1 - openIndex);
		string[] array = text.Split(new char[]
		{
			'\n'
		});
		if (variable == null)
		{
			variable = new Dictionary<int, Road>();
		}
		else
		{
			variable.Clear();
		}
		int roadKey = 0;
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i].Equals(string.Empty))
			{
				roadKey++;
				Road value = new Road();
				variable.Add(roadKey, value);
			}
			else if (array[i].Length == 3)
			{
				RoadPoint roadPoint = new RoadPoint();
				roadPoint.row = int.Parse(array[i][0].ToString());
				roadPoint.col = int.Parse(array[i][2].ToString());
				if (!variable.ContainsKey(roadKey))
				{
					roadKey++;
					Road value2 = new Road();
					variable.Add(roadKey, value2);
				}
				variable[roadKey].roadPointList.Add(roadPoint);
			}
		}
	}

	/// <summary>
	/// Reads one SquareData per line in "r,c" form, with a single-digit row and column. Any line of
	/// another length, including a blank one, is logged and skipped. Returns null when the block
	/// cannot be located.
	/// </summary>
	private void SetEnterOrEixtValue<T>(string content, string atr, out List<T> variable) where T : SquareData, new()
	{
		variable = null;
		int openIndex = 0;
		int closeIndex = 0;
		openIndex = content.IndexOf(atr + "\n");
		closeIndex = content.LastIndexOf("\n" + atr);
		if (closeIndex - atr.Length - 1 - openIndex < 0)
		{
			return;
		}
		string text = content.Substring(openIndex + atr.Length + 1, closeIndex - atr.Length - 1 - openIndex);
		string[] array = text.Split(new char[]
		{
			'\n'
		});
		if (variable == null)
		{
			variable = new List<T>();
		}
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i].Length == 3)
			{
				T item = Activator.CreateInstance<T>();
				item.row = int.Parse(array[i][0].ToString());
				item.col = int.Parse(array[i][2].ToString());
				variable.Add(item);
			}
			else
			{
				Debug.Log("出口数据格式不对");
			}
		}
	}

	/// <summary>
	/// Each line must be the seven characters "r1,c1,r2,c2", giving two single-digit cells;
	/// "1,2,1,3" sets row1 1, col1 2, row2 1 and col2 3. Unlike the other helpers, a zero-length
	/// block also returns null.
	/// </summary>
	private void SetFromOrBarValue<T>(string content, string atr, out List<T> variable) where T : BaseData, new()
	{
		variable = null;
		int openIndex = 0;
		int closeIndex = 0;
		openIndex = content.IndexOf(atr + "\n");
		closeIndex = content.LastIndexOf("\n" + atr);
		if (closeIndex - atr.Length - 1 - openIndex <= 0)
		{
			return;
		}
		string text = content.Substring(openIndex + atr.Length + 1, closeIndex - atr.Length - 1 - openIndex);
		if (text.Equals(string.Empty))
		{
			return;
		}
		string[] array = text.Split(new char[]
		{
			'\n'
		});
		if (variable == null)
		{
			variable = new List<T>();
		}
		else
		{
			variable.Clear();
		}
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i].Length == 7)
			{
				T item = Activator.CreateInstance<T>();
				item.row1 = int.Parse(array[i][0].ToString());
				item.col1 = int.Parse(array[i][2].ToString());
				item.row2 = int.Parse(array[i][4].ToString());
				item.col2 = int.Parse(array[i][6].ToString());
				variable.Add(item);
			}
			else
			{
				Debug.Log("配置传送门/栅栏的数据格式不对");
			}
		}
	}

	/// <summary>
	/// Turns a block of lines into a [rows, columns] string grid, leaving variable null when the
	/// block cannot be located. Without commas, each character is a cell and the width comes from
	/// the first line, so "1101\n0110" gives a 2×4 grid with "1" at [0,0]. A later row longer than
	/// the first overflows the array and throws IndexOutOfRangeException, so every row must be as
	/// wide as the first.
	/// </summary>
	private void SetTwoArrayValue(string content, string atr, out string[,] variable, bool isCommaed = false)
	{
		variable = null;
		int openIndex = 0;
		int closeIndex = 0;
		openIndex = content.IndexOf(atr + "\n");
		closeIndex = content.LastIndexOf("\n" + atr);
		int startIndex = openIndex + atr.Length + 1;
		int length = closeIndex - atr.Length - 1 - openIndex;
		if (length < 0 || startIndex < 0)
		{
			return;
		}
		string text = content.Substring(startIndex, length);
		string[] array = text.Split(new char[]
		{
			'\n'
		});
		if (!isCommaed)
		{
			if (variable == null)
			{
				variable = new string[array.Length, array[0].Length];
			}
			for (int i = 0; i < array.Length; i++)
			{
				for (int j = 0; j < array[i].Length; j++)
				{
					variable[i, j] = array[i][j].ToString();
				}
			}
		}
		else
		{
			// In comma mode, allocation waits for the first row's split so the width is that row's
			// token count. Each token, which may be longer than one character, becomes one cell.
			for (int k = 0; k < array.Length; k++)
			{
				string[] array2 = array[k].Split(new char[]
				{
					','
				});
				if (variable == null)
				{
					variable = new string[array.Length, array2.Length];
				}
				for (int l = 0; l < array2.Length; l++)
				{
					variable[k, l] = array2[l];
				}
			}
		}
	}

	/// <summary>
	/// Returns the text between the first and last occurrences of atr, as CheckTextContentField
	/// does, but with its own warnings. When nothing lies between the markers, the warning includes
	/// the index just past the first marker and the last index minus the marker length.
	/// </summary>
	private string GetValue(string content, string atr)
	{
		if (content.IndexOf(atr) == -1 || content.LastIndexOf(atr) == -1)
		{
			Debug.LogWarning(content + "中没有该属性字段" + atr);
			return null;
		}
		int num = content.IndexOf(atr);
		int num2 = content.LastIndexOf(atr);
		if (content.IndexOf(atr) + atr.Length < content.LastIndexOf(atr))
		{
			string result = content.Substring(content.IndexOf(atr) + atr.Length, content.LastIndexOf(atr) - atr.Length - content.IndexOf(atr));
			return result;
		}
		else
		{
			Debug.LogWarning(string.Concat(new object[]
			{
				content,
				"中该字段没有赋值:",
				content.IndexOf(atr) + atr.Length,
				" ",
				content.LastIndexOf(atr) - atr.Length
			}));
		}
		return null;
	}
}
