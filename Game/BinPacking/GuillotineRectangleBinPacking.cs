/*
 * Packs rectangles into one sheet by keeping a list of free areas, which starts as one area
 * covering the whole sheet. AddRect asks FindOpenRect for the smallest free area that fits, places
 * the rectangle at that area's top-left corner, and SpliteRect then replaces the area with two
 * leftover pieces. When merging is on, MergeRects rejoins neighbouring pieces that share a full
 * edge, using a sorted order and binary-search bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BinPacking
{

	public class GuillotineRectangleBinPacking 
    {
        private delegate bool RectCmpDelegate(Rect a, Rect b);

        private bool m_enableMerge;
        private static RectCmpDelegate cmdLessRectHorz;
        private static RectCmpDelegate cmdLessRectVert;
        
        private List<Rect> m_openRects = new List<Rect>();
        private List<Rect> m_undoRects = new List<Rect>();

		/// <summary>
		/// Leaves the free list empty, so AddRect returns false until Reset supplies a sheet, and
		/// merging stays off.
		/// </summary>
		public GuillotineRectangleBinPacking()
		{
			
		}
		
		public GuillotineRectangleBinPacking(int w, int h, bool enableMerge)
		{
            m_enableMerge = enableMerge;

			Reset(w, h);		
		}
		
		public void Reset(int w, int h)
		{
			m_openRects.Clear();
			m_openRects.Add(new Rect(0, 0, w, h));
		}
		
        public void PrepareUndo()
        {
            m_undoRects.Clear();
            m_undoRects.AddRange(m_openRects);
        }

        /// <summary>
        /// Restores the snapshot without clearing it, so it can be restored again; after
        /// CancelUndo, or with no PrepareUndo, this leaves no free area at all.
        /// </summary>
        public void Undo()
        {
            m_openRects.Clear();
            m_openRects.AddRange(m_undoRects);
        }

        public void CancelUndo()
        {
            m_undoRects.Clear();
        }

		/// <summary>
		/// Returns false with an empty result when nothing fits or an exception is caught; on
		/// success the result's size is the turned one whenever isRotated is set.
		/// </summary>
		public bool AddRect(int rectWidth, int rectHeight, out BinPackingResult binPackingResult)
		{
            try
            {
                binPackingResult = new BinPackingResult();
                bool rotate = false;
                int index = FindOpenRect(ref rectWidth, ref rectHeight, ref rotate);
                
                if (index < 0)
                    return false;

                binPackingResult.rect.left = m_openRects[index].left;
                binPackingResult.rect.top = m_openRects[index].top;
                binPackingResult.rect.right = binPackingResult.rect.left + rectWidth;
                binPackingResult.rect.bottom = binPackingResult.rect.top + rectHeight;
                binPackingResult.isRotated = rotate;

                SpliteRect(index, rectWidth, rectHeight, binPackingResult.rect.right, binPackingResult.rect.bottom);
                
                if (m_enableMerge)
                    MergeRects();

                return true;
            }
            catch (Exception ex)
            {
                Debug.LogError("ERROR AddRect: " + ex);
                binPackingResult = new BinPackingResult();
                return false;
            }
		}

		/// <summary>
		/// Keeps the smallest fitting area, and on a tie keeps the earlier area; for one area the
		/// upright fit wins, because the turned fit must be strictly smaller. Example: with areas
		/// 10x4 then 4x10 and a request of 3x8, the first area fits only turned (area 40); the
		/// second fits upright, but 40 is not below 40, so index 0 turned is returned and the size
		/// becomes 8x3.
		/// </summary>
		private int FindOpenRect(ref int rectWidth, ref int rectHeight, ref bool isRotated)
		{
			int index = -1;
			int minArea = int.MaxValue;
            isRotated = false;

            int area;
			for (int i = 0; i < m_openRects.Count; ++i)
			{
				// Try to place the rectangle in upright (non-rotated) orientation.
				if (rectWidth <= m_openRects[i].Width && rectHeight <= m_openRects[i].Height)
				{
                    area = m_openRects[i].Width * m_openRects[i].Height;

					if (area < minArea)
					{
						index = i;
						minArea = area;
                        isRotated = false;
					}
				}
				
				if (rectWidth <= m_openRects[i].Height && rectHeight <= m_openRects[i].Width)
				{
					area = m_openRects[i].Width * m_openRects[i].Height;

					if (area < minArea)
					{
						index = i;
						minArea = area;
                        isRotated = true;
					}
				}
			}

            if (isRotated)
            {
                int temp = rectWidth;
                rectWidth = rectHeight;
                rectHeight = temp;
            }

            return index;
		}

		/// <summary>
		/// Cuts the used area along its longer side into a right piece and a bottom piece. Example:
		/// area (0,0)-(10,4) with a placement ending at r=3, b=2 is wider than tall, so rect1 is
		/// (3,0)-(10,4) at full height and rect2 is (0,2)-(3,4) under the placement.
		/// </summary>
		private void SpliteRect(int rectIndex, int w, int h, int r, int b)
		{
			int aw = m_openRects[rectIndex].Width;
			int ah = m_openRects[rectIndex].Height;
			
			Rect rect1;
			Rect rect2;
			
			if (aw > ah) {
				rect1 = new Rect(r, m_openRects[rectIndex].top, m_openRects[rectIndex].right, m_openRects[rectIndex].bottom);
                rect2 = new Rect(m_openRects[rectIndex].left, b, r, m_openRects[rectIndex].bottom);
			} else {
				rect1 = new Rect(r, m_openRects[rectIndex].top, m_openRects[rectIndex].right, b);
                rect2 = new Rect(m_openRects[rectIndex].left, b, m_openRects[rectIndex].right, m_openRects[rectIndex].bottom);
			}
			
			// Drops the used area by moving the last entry into its slot, then stores rect1 last
			// and appends rect2, so the list grows by one.
			m_openRects[rectIndex] = m_openRects[m_openRects.Count - 1];
			m_openRects[m_openRects.Count - 1] = rect1;
			m_openRects.Add(rect2);
		}

		/// <summary>
		/// Binary search over [first, last) for the first entry that does not compare less than
		/// value; the result only means something when that range is sorted by cmp.
		/// </summary>
		private int LowerBound(int first, int last, Rect value, RectCmpDelegate cmp) {
			int count = last - first;
			int step = 0;

            int i = first;
			while (count > 0) {
				i = first;
				step = count / 2;
				i += step;
				if (cmp(m_openRects[i], value)) {
					first = ++i;
					count -= step + 1;
				}
				else
					count = step;
			}
			
			return first;
		}
		
		/// <summary>
		/// Finds the first entry in [first, last) that value compares less than; together with
		/// LowerBound, it brackets the entries that neither precede nor follow value.
		/// </summary>
		private int UpperBound(int first, int last, Rect value, RectCmpDelegate cmp) {
			int count = last - first;
			int step = 0;

            int i = first;
			while (count > 0) {
				i = first;
				step = count / 2;
				i += step;
				if (!cmp(value, m_openRects[i])) {
					first = ++i;
					count -= step + 1;
				}
				else
					count = step;
			}
			
			return first;
		}
		
		/// <summary>
		/// Repeats a horizontal pass and then a vertical pass until a full round joins nothing,
		/// because each join can create new neighbours.
		/// </summary>
		private void MergeRects()
		{
            cmdLessRectHorz = LessRectHorz;
            cmdLessRectVert = LessRectVert;

			bool found = true;
			
			while (found)
			{
                found = false;

                // Horizontal merge
                m_openRects.Sort((a, b) => cmdLessRectHorz(a, b) ? -1 : (cmdLessRectHorz(b, a) ? 1 : 0));

                for (int i = 0; i < m_openRects.Count; ++i)
                {
                    Rect item = m_openRects[i];

                    int begin = LowerBound(i, m_openRects.Count, item, cmdLessRectHorz);
                    int end = UpperBound(i, m_openRects.Count, item, cmdLessRectHorz);
                    for (int j = begin; j != end; ++j)
                    {
                        // Joins only when both areas share top and bottom and item ends exactly
                        // where the other starts, e.g. (0,0)-(3,4) and (3,0)-(10,4) become
                        // (0,0)-(10,4).
                        if (item.top == m_openRects[j].top && item.bottom == m_openRects[j].bottom && item.right == m_openRects[j].left)
                        {
                            Rect newRect = new Rect(item.left, item.top, m_openRects[j].right, m_openRects[j].bottom);
                            m_openRects[i] = newRect;

                            // Removes the absorbed area by swapping in the last entry, and the
                            // break limits each i to one join per pass.
                            m_openRects[j] = m_openRects[m_openRects.Count - 1];
                            m_openRects.RemoveAt(m_openRects.Count - 1);
                            found = true;
                            break;
                        }
                    }
                }

                // Vertical merge
                m_openRects.Sort((a, b) => cmdLessRectVert(a, b) ? -1 : (cmdLessRectVert(b, a) ? 1 : 0));

                for (int i = 0; i < m_openRects.Count; ++i)
                {
                    Rect item = m_openRects[i];

                    int begin = LowerBound(i, m_openRects.Count, item, cmdLessRectVert);
                    int end = UpperBound(i, m_openRects.Count, item, cmdLessRectVert);
                    for (int j = begin; j != end; ++j)
                    {
                        if (item.left == m_openRects[j].left && item.right == m_openRects[j].right && item.bottom == m_openRects[j].top)
                        {
                            Rect newRect = new Rect(item.left, item.top, m_openRects[j].right, m_openRects[j].bottom);
                            m_openRects[i] = newRect;

                            m_openRects[j] = m_openRects[m_openRects.Count - 1];
                            m_openRects.RemoveAt(m_openRects.Count - 1);
                            found = true;
                            break;
                        }
                    }
                }
			}
		}

        /// <summary>
        /// Touching areas (a.right == b.left) do not count as less, so they fall inside the same
        /// LowerBound/UpperBound range and can be joined.
        /// </summary>
        private static bool LessRectHorz(Rect a, Rect b)
        {
            return a.right < b.left;
        }

        private static bool LessRectVert(Rect a, Rect b)
        {
            return a.bottom < b.top;
        }
	}
	
}
