/*
 * Computes where a new row goes in a flat, level-annotated precalculation structure and which
 * position number it gets. Rows form a tree only through their Level values, so every search walks
 * up or down the list comparing levels and line types. The Find methods return a 1-based insert
 * row and level, or null when the selected row cannot take that insert; the numbering methods then
 * number the new row between its same-type siblings or renumber a whole sibling run.
 */
using System.Collections.Generic;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

/// <summary>
/// Pure structure-tree navigation for precalculation row inserts and position renumbering.
/// </summary>
internal static class PrecalculationStructurePlacement
{
    public const short Root = 100;
    public const short Material = 50;
    public const short Operation = 52;
    public const short CostLine = 2;
    public const short End = 101;

    /// <summary>
    /// One structure row as navigation needs it; a null Level counts as 1 where a default is taken,
    /// but compares false in lifted ==, &lt; and &gt; tests, which ends the walks below.
    /// </summary>
    public readonly record struct Row(
        short LineType,
        short? Level,
        string? CostElementKind,
        int? PositionOverride);

    /// <summary>
    /// Finds the insert row and level for a material from the selected 1-based row; a selected
    /// value below 1 is treated as row 1.
    /// </summary>
    public static (int Row, short Level)? FindMaterialRow(IReadOnlyList<Row> rows, int selected)
    {
        var count = rows.Count;
        var row = Math.Max(selected, 1);
        var type = At(rows, row).LineType;
        var level = At(rows, row).Level ?? 1;

        if (type == Root)
        {
            level = 2;
        }
        else if (type == Material)
        {
            var kind = At(rows, row).CostElementKind?.Trim() ?? string.Empty;
            // A material other than kind E or M whose next row is deeper already has children, so
            // the new material goes one level below it.
            if (kind != "E" && kind != "M" && row + 1 < count && level < (At(rows, row + 1).Level ?? 1))
                level++;
        }
        else if (type >= Operation && type <= 58)
        {
            // Steps back over the operation run at this level so the material lands ahead of it;
            // for types 53 to 58 the material then sits one level higher.
            while (row > 2 && At(rows, row).LineType == Operation && At(rows, row).Level == level)
                row--;

            if (type != Operation) level--;
        }
        else if (type == CostLine || type >= 200 && type <= 240)
        {
            // Steps back to the nearest material or level change, and the material is inserted at
            // level 2 after that row.
            while (row > 1 && At(rows, row).LineType != Material && At(rows, row).Level == level)
                row--;

            level = 2;
        }
        else
        {
            return null;
        }

        // Inserts after the found row; for a selected material the new row takes that row's own
        // index and so goes before it.
        if (type is not (Material or End))
            row++;

        return (row, level);
    }

    /// <summary>
    /// Finds the insert row and level for an operation; the returned row is the one after the row
    /// found here.
    /// </summary>
    public static (int Row, short Level)? FindOperationRow(IReadOnlyList<Row> rows, int selected)
    {
        var count = rows.Count;
        var row = Math.Max(selected, 1);
        var type = At(rows, row).LineType;
        var level = At(rows, row).Level ?? 1;
        var i = row;
        // Walks up to the anchor: the nearest Root, a row at a shallower level, or row 1.
        for (; i > 1 && At(rows, i).LineType != Root && At(rows, i).Level >= level; i--)
        {
        }

        var anchor = At(rows, i);
        var anchorLevel = anchor.Level;
        var end = row;
        // end becomes the last row of the selected row's subtree.
        if (type != End)
            while (end + 1 < count && At(rows, Math.Min(count, end + 1)).Level > level)
                end++;

        if (type is Material or Root)
        {
            var kind = At(rows, row).CostElementKind?.Trim() ?? string.Empty;
            if (type == Root || kind == "E" || kind == "M")
                level++;
            for (var candidate = row + 1; candidate <= count; candidate++)
            {
                var candidateType = At(rows, candidate).LineType;
                // Stops before the first cost row, an operation at the target level or, under a
                // material, a shallower row; with no stop, row stays the selected one and the
                // operation follows it directly.
                if (candidateType == CostLine || candidateType >= 200 ||
                    candidateType == Operation && At(rows, candidate).Level == level ||
                    type == Material && At(rows, candidate).Level < level)
                {
                    row = candidate - 1;
                    break;
                }
            }
        }
        else if (type == Operation)
        {
            // The new operation follows the selected operation's whole subtree as its sibling.
            row = end;
            level = (short)((anchorLevel ?? 1) + 1);
        }
        else if (type is >= 53 and <= 58)
        {
            // Moves down over rows deeper than the anchor, stopping before an End row.
            while (row < count && At(rows, row + 1).LineType != End && At(rows, row).Level > anchorLevel)
                row++;

            level = anchorLevel ?? 1;
        }
        else
        {
            return null;
        }

        return (row + 1, level);
    }

    /// <summary>
    /// Routes materials (50, 500, 501) and operations to their finders and places roots, types 53
    /// to 58 and cost types itself.
    /// </summary>
    public static (int Row, short Level)? FindPosition(IReadOnlyList<Row> rows, int selected, short type)
    {
        if (type is Material or 500 or 501)
            return FindMaterialRow(rows, selected);

        if (type == Operation)
            return FindOperationRow(rows, selected);

        var count = rows.Count;
        var row = Math.Max(selected, 1);
        var rowType = At(rows, row).LineType;
        var level = At(rows, row).Level ?? 1;
        if (type == Root)
        {
            // A root takes the selected Root or End row's own index, at level 1.
            if (rowType != Root && rowType != End) return null;
            return (row, 1);
        }

        if (type is >= 53 and <= 58)
        {
            // Under an operation the new row goes one level deeper; beside a 53–58 row it shares
            // that level.
            if (rowType == Operation) level++;
            else if (rowType is < Operation or > 58) return null;
        }
        else if (type is >= 200 and <= 205 or 210 or 215 or 220 or 225 or CostLine or 60)
        {
            level = 2;
            // Stops just before the next cost-type row. Example: five rows, selected 2, a cost row
            // at 4: row ends at 3, so the insert lands at 4, ahead of it; with none, row clamps to
            // 5 and the result is 6, after the last row.
            for (row++; row <= count; row++)
            {
                var t = At(rows, row).LineType;
                if (t is >= 200 and <= 205 or 215 or 220 or 225 or CostLine)
                {
                    row--;
                    break;
                }
            }
            if (row > count) row = count;
        }
        else return null;

        // An End row keeps its index, so the insert goes before it; any other row is followed.
        if (rowType != End) row++;
        return (row, level);
    }

    public static int MaterialPositionNumber(IReadOnlyList<Row> rows, int row, int step) =>
        PositionNumber(rows, row, step, Material);

    public static int OperationPositionNumber(IReadOnlyList<Row> rows, int row, int step) =>
        PositionNumber(rows, row, step, Operation);

    /// <summary>
    /// Numbers a new row between its nearest same-type siblings at this level, looking only inside
    /// the parent's block.
    /// </summary>
    private static int PositionNumber(IReadOnlyList<Row> rows, int row, int step, short lineType)
    {
        var count = rows.Count;
        var level = At(rows, row).Level ?? 1;
        int? nextOverride = 0;
        var previous = 0;
        if (row <= count && row > 1)
        {
            for (var candidate = row + 1; candidate <= count; candidate++)
            {
                if ((At(rows, candidate).Level ?? 1) < level) break;
                if (At(rows, candidate).Level == level && At(rows, candidate).LineType == lineType)
                {
                    nextOverride = At(rows, candidate).PositionOverride;
                    break;
                }
            }
        }

        for (var candidate = row - 1; candidate > 0; candidate--)
        {
            if ((At(rows, candidate).Level ?? 1) <= level - 1) break;
            if (At(rows, candidate).Level == level && At(rows, candidate).LineType == lineType)
            {
                previous = At(rows, candidate).PositionOverride ?? 0;
                break;
            }
        }

        // No free number lies between the neighbours, so the step is added to the previous one
        // instead.
        if (nextOverride is { } next && previous + 1 >= next)
            nextOverride = 0;

        // Example: previous 10, next 20 gives 20 − 10/2 = 15; previous 10, next 13 gives 11.5,
        // rounded away from zero to 12; with no next sibling, or one without an override, previous
        // 10 and step 10 give 20.
        return nextOverride is null or 0
            ? previous + step
            : (int)Math.Round((decimal)nextOverride.Value - (decimal)(nextOverride.Value - previous) / 2, MidpointRounding.AwayFromZero);
    }

    public static Dictionary<int, int> MaterialRunningNumbers(IReadOnlyList<Row> rows, int row, int step) =>
        RunningNumbers(rows, row, step, Material);

    public static Dictionary<int, int> OperationRunningNumbers(IReadOnlyList<Row> rows, int row, int step) =>
        RunningNumbers(rows, row, step, Operation);

    /// <summary>
    /// Numbers each same-type row at this level within the contiguous block at this level or
    /// deeper, keyed by 1-based row; step 10 gives 10, 20, 30.
    /// </summary>
    private static Dictionary<int, int> RunningNumbers(IReadOnlyList<Row> rows, int row, int step, short lineType)
    {
        var level = At(rows, row).Level ?? 1;
        var first = row;
        while (first > 1 && (At(rows, first - 1).Level ?? 1) >= level) first--;

        var numbers = new Dictionary<int, int>();
        var value = 0;
        for (var candidate = first; candidate <= rows.Count && (At(rows, candidate).Level ?? 1) >= level; candidate++)
        {
            if (At(rows, candidate).Level == level && At(rows, candidate).LineType == lineType)
                numbers[candidate] = value += step;
        }
        return numbers;
    }

    /// <summary>
    /// Row numbers throughout are 1-based; this converts them to the list's 0-based index.
    /// </summary>
    private static Row At(IReadOnlyList<Row> rows, int row) => rows[row - 1];
}
