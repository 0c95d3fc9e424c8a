using System;
using System.Collections.Generic;
using System.Linq;
using Protocols.Gobang;
using Utility;

namespace HelpAsset.GobangHelp
{
    /// <summary>The Gobang board (15 x 15 points, [x, y]) and its five-in-a-row rule.</summary>
    public static class GobangHelp
    {
        public const int Size = 15;

        // the four lines through a point: across, down, and the two diagonals
        private static readonly (int dx, int dy)[] Directions = { (1, 0), (0, 1), (1, 1), (1, -1) };

        public static bool InBoard(int x, int y, EChessType[,] types)
        {
            return x >= 0 && y >= 0 && x < types.GetLength(0) && y < types.GetLength(1);
        }

        /// <summary>The stone on the point; none off the board.</summary>
        public static EChessType GetTypes(int x, int y, EChessType[,] types)
        {
            return InBoard(x, y, types) ? types[x, y] : EChessType.none;
        }

        /// <summary>Puts type (none to clear) on the point; false off the board.</summary>
        public static bool SetTypes(int x, int y, EChessType type, EChessType[,] types)
        {
            if (!InBoard(x, y, types))
            {
                return false;
            }
            types[x, y] = type;
            return true;
        }

        // stones of type that follow the point (x, y) one after another in the direction (dx, dy), the point itself left out
        private static int CountFrom(int x, int y, int dx, int dy, EChessType type, EChessType[,] types)
        {
            int count = 0;
            for (int i = 1; GetTypes(x + dx * i, y + dy * i, types) == type; i++)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// The longest row of stones of type through the point, the point counted as a stone of type (whatever stands there):
        /// asked before the stone is set, 5 or more means the move wins. 0 off the board.
        /// </summary>
        public static int CheckLink(int x, int y, EChessType type, EChessType[,] types)
        {
            if (!InBoard(x, y, types) || type == EChessType.none)
            {
                return 0;
            }
            return Directions.Max(d => 1 + CountFrom(x, y, d.dx, d.dy, type, types) + CountFrom(x, y, -d.dx, -d.dy, type, types));
        }

        /// <summary>The points of the row of five or more of type through the point, from one end to the other; empty when there is none.</summary>
        public static List<stChessPosition> GetWinPosition(int x, int y, EChessType[,] types, EChessType type)
        {
            var lstPositions = new List<stChessPosition>();
            if (!InBoard(x, y, types) || type == EChessType.none)
            {
                return lstPositions;
            }
            foreach (var (dx, dy) in Directions)
            {
                int back = CountFrom(x, y, -dx, -dy, type, types);
                int forward = CountFrom(x, y, dx, dy, type, types);
                if (1 + back + forward < 5)
                {
                    continue;
                }
                for (int i = -back; i <= forward; i++)
                {
                    lstPositions.Add(new stChessPosition { x = x + dx * i, y = y + dy * i });
                }
                break;
            }
            return lstPositions;
        }

        /// <summary>A draw: no free point is left on the board.</summary>
        public static bool CheckDraw(EChessType[,] types)
        {
            foreach (var type in types)
            {
                if (type == EChessType.none)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The board from its saved form, row after row of Size points (x * Size + y).</summary>
        public static EChessType[,] GetChessTypes(EChessType[] array)
        {
            var types = new EChessType[Size, Size];
            for (int i = 0; array != null && i < array.Length && i < Size * Size; i++)
            {
                types[i / Size, i % Size] = array[i];
            }
            return types;
        }

        /// <summary>The saved form of the board (see GetChessTypes).</summary>
        public static EChessType[] SetChessTypes(EChessType[,] types)
        {
            var array = new EChessType[Size * Size];
            for (int x = 0; x < Size; x++)
            {
                for (int y = 0; y < Size; y++)
                {
                    array[x * Size + y] = GetTypes(x, y, types);
                }
            }
            return array;
        }
    }
}

namespace Gobang
{
    using HelpAsset.GobangHelp;

    /// <summary>
    /// The Gobang robot's move: the free point next to the stones that is worth most, its own rows it makes (attack)
    /// weighed a little above the other's rows it blocks (defence); with errorPercent (0 to 1) chance a random point next to the stones.
    /// </summary>
    public static class GobangAI
    {
        private static readonly (int dx, int dy)[] Directions = { (1, 0), (0, 1), (1, 1), (1, -1) };

        public static stChessPosition GetPosition(EChessType[,] types, EChessType selfType, double errorPercent)
        {
            var lstCandidates = Candidates(types);
            if (lstCandidates.Count == 0)
            {
                // an empty board: the centre
                return new stChessPosition { x = GobangHelp.Size / 2, y = GobangHelp.Size / 2 };
            }
            if (RandomHelp.RandomDouble(0, 1) < errorPercent)
            {
                return lstCandidates.RandomOne();
            }

            EChessType otherType = selfType == EChessType.black ? EChessType.white : EChessType.black;
            long bestScore = long.MinValue;
            var lstBest = new List<stChessPosition>();
            foreach (var pos in lstCandidates)
            {
                long score = PointScore(pos.x, pos.y, selfType, types) * 11 / 10 + PointScore(pos.x, pos.y, otherType, types);
                if (score > bestScore)
                {
                    bestScore = score;
                    lstBest.Clear();
                }
                if (score == bestScore)
                {
                    lstBest.Add(pos);
                }
            }
            return lstBest.RandomOne();
        }

        /// <summary>The free points at most two points away from a stone.</summary>
        public static List<stChessPosition> Candidates(EChessType[,] types)
        {
            var lstResults = new List<stChessPosition>();
            for (int x = 0; x < types.GetLength(0); x++)
            {
                for (int y = 0; y < types.GetLength(1); y++)
                {
                    if (types[x, y] != EChessType.none)
                    {
                        continue;
                    }
                    bool near = false;
                    for (int dx = -2; dx <= 2 && !near; dx++)
                    {
                        for (int dy = -2; dy <= 2 && !near; dy++)
                        {
                            near = GobangHelp.GetTypes(x + dx, y + dy, types) != EChessType.none;
                        }
                    }
                    if (near)
                    {
                        lstResults.Add(new stChessPosition { x = x, y = y });
                    }
                }
            }
            return lstResults;
        }

        /// <summary>What a stone of type on the free point is worth: the rows it makes on the four lines, by length and open ends.</summary>
        public static long PointScore(int x, int y, EChessType type, EChessType[,] types)
        {
            long score = 0;
            foreach (var (dx, dy) in Directions)
            {
                int count = 1;
                int openEnds = 0;
                foreach (int sign in new[] { 1, -1 })
                {
                    int i = 1;
                    while (GobangHelp.GetTypes(x + sign * dx * i, y + sign * dy * i, types) == type)
                    {
                        count++;
                        i++;
                    }
                    int endX = x + sign * dx * i, endY = y + sign * dy * i;
                    if (GobangHelp.InBoard(endX, endY, types) && types[endX, endY] == EChessType.none)
                    {
                        openEnds++;
                    }
                }
                score += RowScore(count, openEnds);
            }
            return score;
        }

        private static long RowScore(int count, int openEnds)
        {
            if (count >= 5) return 1000000;
            if (openEnds == 0) return 0;
            switch (count)
            {
                case 4: return openEnds == 2 ? 100000 : 10000;
                case 3: return openEnds == 2 ? 10000 : 1000;
                case 2: return openEnds == 2 ? 1000 : 100;
                default: return openEnds == 2 ? 10 : 1;
            }
        }
    }
}
