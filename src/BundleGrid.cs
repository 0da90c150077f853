/*
 * Lays out reward cells in a centered arrangement. The first bigNum cells form a large top row at
 * height bigShift; the rest form one row, or two rows when there are more than five. Each add or
 * remove recomputes every position and scale. Cells are reparented under this grid and must have a
 * child named Label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BundleGrid : MonoBehaviour {
	public int bigNum = 2;
	public float bigShift = 100.0f;
	public float bigGap = 100.0f;
	public float bigScale = 1.4f;
	public float smallScale = 0.8f;
	public float bigLabelScale = 30f;
	public float smallLabelScale = 30f;
	
	public float rowsGap = 50.0f;
	public float columnsGap = 50.0f;
	
	private List<Transform> elements = new List<Transform>();
	
	public void ClearGrid() {
		for (int i = elements.Count - 1; i>-1; i--) {
			Destroy(elements[i].gameObject);
		}
		
		elements = new List<Transform>();
	}
	
	public void AddComponent(Transform element) {
		element.transform.parent = transform;
		elements.Add(element);
		RecountGrid();
	}
	
	public void RemoveElement(Transform element) {
		elements.Remove(element);
		RecountGrid();
	}
	
	private void RecountGrid() {
		// With fewer cells than bigNum, only those cells are placed in the big row.
		int bN = Mathf.Min(bigNum, elements.Count);
		for (int i = 0; i < bN; i++) {
			// Centers the row on x 0: with bN 2 and bigGap 100, x is -50 and 50.
			float x = -((bN-1) / 2.0f - i) * bigGap;
			
			elements[i].transform.localPosition = new Vector3(x, bigShift, 0.0f);
			elements[i].localScale = new Vector3(bigScale, bigScale, 1.0f);
			elements[i].Find("Label").localScale = new Vector3(bigLabelScale, bigLabelScale, 1.0f);
		}
		
		int rNum = elements.Count - bigNum;
		int rRows = 1;
		if (rNum > 5) {
			rRows = 2;
		}
		// Rounds up: 7 remaining cells give 2 rows with 4 columns, so row 0 holds 4 cells and row
		// 1 holds 7 − 4 = 3.
		int rCols = rNum / rRows;
		if (rNum % rRows != 0) {
			rCols++;
		}
		
		for (int i = 0; i < rRows; i++) { 
			
			int cRN = (i + 1) * rCols >= rNum ?  rNum - i*rCols : rCols;
			
			int rPrev = i * rCols;
			// Rows are centered on y 0: with two rows and rowsGap 50, y is 25 and then -25.
			float y = ((rRows-1) / 2.0f - i) * rowsGap;
			for (int j = 0; j < cRN; j++) {
				
				float x = -((cRN-1) / 2.0f - j) * columnsGap;
				
				// The index skips the big cells by bN and the earlier rows by rPrev.
				elements[rPrev + j + bN].transform.localPosition = new Vector3(x, y, 0.0f);
				elements[rPrev + j + bN].localScale = new Vector3(smallScale, smallScale, 1.0f);
				elements[rPrev + j + bN].Find("Label").localScale = new Vector3(smallLabelScale, smallLabelScale, 1.0f);
				
			}
		}
	}
}
