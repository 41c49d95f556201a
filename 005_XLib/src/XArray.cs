using System;
using System.Collections.Generic;
using System.Linq;
using XLib.Drawing;

namespace XLib;

/// <summary>
/// Implements a 2D array which is intended to be read from multiple places
/// with a low rate of change. Changed or not, the underlying array is always
/// newed up even if it changed use of XCollection may be more appropriate.
/// For collections with infrequent changes, the class may reduce
/// GC by minimizing GC on read access.
/// </summary>
/// <typeparam name="T"></typeparam>
public class XArray<T>
{
    private int _rowCount;
    private int _colCount;
    private List<T> _array;
    private readonly T _defaultValue;

    public XArray(int rows = 0, int cols = 0, T def = default!)
    {
        _rowCount = rows;
        _colCount = cols;
        _defaultValue = def;

        int cnt = rows * cols;
        _array = new(cnt);
        for (int i = 0; i < cnt; ++i)
            _array.Add(_defaultValue);
    }

    /// <summary>
    /// Returns the live backing list. ResizeTo replaces it, so a list obtained earlier stops
    /// reflecting the grid.
    /// </summary>
    public List<T> AllValues => _array;
    public int RowCount => _rowCount;
    public int ColumnCount => _colCount;

    public T this[int row, int col]
    {
        get => Get(row, col);
        set => Set(row, col, value);
    }

    public T Get(int row, int col)
    {
        if (!XLog.Assert(row >= 0 && col >= 0))
            return _defaultValue;
        // Reads outside the grid return the default value instead of throwing; only Set grows the
        // grid.
        if (row >= _rowCount || col >= _colCount)
            return _defaultValue;
        // Row-major storage: with 4 columns, (2, 1) is element 9.
        return _array[(row * _colCount) + col];
    }
    public void Set(int row, int col, T val)
    {
        if (!XLog.Assert(row >= 0 && col >= 0))
            return;

        // Growing keeps existing cells at their row and column and fills new cells with the
        // default.
        if (row >= _rowCount || col >= _colCount)
            ResizeTo(Math.Max(row + 1, _rowCount), Math.Max(col + 1, _colCount), _defaultValue);

        _array[(row * _colCount) + col] = val;
    }

    public System.Drawing.Point GetPositionOf(T val)
    {
        int pos = _array.IndexOf(val);
        // An absent value returns before the modulo, so an empty grid with zero columns never
        // divides by zero.
        if (pos == -1)
            return new(-1, -1);

        // Inverse of row-major indexing: element 9 with 4 columns is column 1, row 2. The Point
        // holds the column as X and the row as Y.
        int col = pos % _colCount;
        int row = (pos - col) / _colCount;

        return new(col, row);
    }

    public void ResizeTo(int rows, int cols) => ResizeTo(rows, cols, _defaultValue);
    public void ResizeTo(int rows, int cols, T def)
    {
        if (rows == _rowCount && cols == _colCount)
            return;

        var oldArray = _array;
        int oldRowCount = _rowCount;
        int oldColCount = _colCount;

        _rowCount = rows;
        _colCount = cols;
        int cnt = _rowCount * _colCount;
        _array = new(cnt);
        for (int r = 0; r < _rowCount; ++r)
            for (int c = 0; c < _colCount; ++c)
            {
                if (r < oldRowCount && c < oldColCount)
                    _array.Add(oldArray[(r * oldColCount) + c]);
                else
                    _array.Add(def);
            }
    }

    public bool Contains(T val) =>
        _array.Contains(val);

    public void Remove(T val)
    {
        int pos = _array.IndexOf(val);
        if (pos != -1)
            _array[pos] = _defaultValue;
    }

    public void ClearValues() => ClearValues(_defaultValue);
    public void ClearValues(T def)
    {
        for (int i = 0; i < _array.Count; i++)
            _array[i] = def;
    }
}
