/*
 * Exercises CUndoRedoMgr's cursor, redo-tail and transaction behaviour using CUndoRedoCell<int>
 * cells whose delegates log which cell ran and in what order. Each test uses a fresh manager and a
 * fresh log.
 */
using DTXEditor.Source.UndoRedo;
using Xunit;

namespace DTXEditor.Tests;

public class UndoRedoTests
{
    /// <summary>
    /// Cell(log, 2) passes 2 and 20 as the two values, so its undo logs "undo 2/20" and its redo
    /// logs "redo 2/20".
    /// </summary>
    private static CUndoRedoCell<int> Cell(List<string> log, int value) =>
        new(null, (s, p) => log.Add($"undo {s}/{p}"), (s, p) => log.Add($"redo {s}/{p}"), value, value * 10);

    [Fact]
    public void UndoAndRedoHandBackTheRightCellAndMoveTheCursor()
    {
        var log = new List<string>();
        var mgr = new CUndoRedoMgr();
        var first = Cell(log, 1);
        var second = Cell(log, 2);
        mgr.t添加节点(first);
        mgr.t添加节点(second);

        // Undo returns the node at the cursor and steps back, leaving one undo and one redo
        // available; redo steps forward again, and the peek does not move the cursor.
        Assert.Same(second, mgr.t获取Undo节点并返回());
        Assert.Equal(1, mgr.可Undo次数);
        Assert.Equal(1, mgr.可Redo次数);
        Assert.Same(first, mgr.t获取Undo节点并返回());
        // Undoing past the first node returns null instead of throwing.
        Assert.Null(mgr.t获取Undo节点并返回());
        Assert.Same(first, mgr.t获取Redo节点并返回());
        Assert.Same(first, mgr.t获取Undo节点仅查看());
        Assert.Equal(1, mgr.可Undo次数);
    }

    [Fact]
    public void AddingAfterAnUndoDropsTheRedoTail()
    {
        var log = new List<string>();
        var mgr = new CUndoRedoMgr();
        mgr.t添加节点(Cell(log, 1));
        mgr.t添加节点(Cell(log, 2));
        mgr.t获取Undo节点并返回();
        var third = Cell(log, 3);
        mgr.t添加节点(third);

        // The undone second cell is discarded, leaving only the first and third cells.
        Assert.Equal(2, mgr.当前总节点数);
        Assert.Equal(0, mgr.可Redo次数);
        Assert.Same(third, mgr.t获取Undo节点并返回());
    }

    [Fact]
    public void ATransactionUndoesAsOneStepInReverseOrderAndRedoesInOrder()
    {
        var log = new List<string>();
        var mgr = new CUndoRedoMgr();
        mgr.t开始事务记录();
        mgr.t添加节点(Cell(log, 1));
        mgr.t添加节点(Cell(log, 2));
        mgr.t结束事务记录();

        Assert.Equal(1, mgr.可Undo次数);
        mgr.t获取Undo节点并返回().tUndo执行();
        // Both cells form one step, so undo runs them newest-first and redo runs them
        // oldest-first.
        Assert.Equal(new[] { "undo 2/20", "undo 1/10" }, log);
        log.Clear();
        mgr.t获取Redo节点并返回().tRedo执行();
        Assert.Equal(new[] { "redo 1/10", "redo 2/20" }, log);
    }

    [Fact]
    public void AnEmptyTransactionLeavesNoStep()
    {
        var mgr = new CUndoRedoMgr();
        mgr.t添加节点(Cell(new List<string>(), 1));
        mgr.t开始事务记录();
        mgr.t结束事务记录();

        // Ending a transaction with nothing recorded adds no node.
        Assert.Equal(1, mgr.当前总节点数);
        Assert.Equal(1, mgr.可Undo次数);
    }

    [Fact]
    public void ClearingDropsEveryStepAndAnOpenTransaction()
    {
        var mgr = new CUndoRedoMgr();
        mgr.t添加节点(Cell(new List<string>(), 1));
        mgr.t开始事务记录();
        mgr.t添加节点(Cell(new List<string>(), 2));

        mgr.t清空();
        mgr.t添加节点(Cell(new List<string>(), 3));

        // Clearing also closes the open transaction, so the third cell is a standalone step and
        // not part of a group.
        Assert.Equal(1, mgr.当前总节点数);
        Assert.Equal(1, mgr.可Undo次数);
    }

    [Fact]
    public void ACellThrowsWhenItHasNoDelegate()
    {
        var cell = new CUndoRedoCell<int>(null, null, null, 1, 2);
        // Any exception type is accepted, because the test pins only that both calls fail.
        Assert.ThrowsAny<Exception>(() => cell.tUndo执行());
        Assert.ThrowsAny<Exception>(() => cell.tRedo执行());
    }
}
