using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the endless zig-zag track ahead of the car: straight rows of road walled on both sides, joined
/// by corner squares that hold a "Corner" trigger. Rows along z always head +z and rows along x turn left
/// or right at random, so the track never doubles back.
/// </summary>
public class TrackGenerator : MonoBehaviour {

	public float minRowLength = 80;
	public float maxRowLength = 120;
	public float roadWidth = 12;
	public float wallHeight = 2;
	public int rowsAhead = 3;

	class Row
	{
		public Vector3 start;
		public Vector3 direction;
		public float length;
		public GameObject root;
	}

	// Once a corner is passed, rows [0] is the row just left and rows [current] the car's row.
	private List<Row> rows = new List<Row> ();
	private int current;

	void Awake ()
	{
		//CarController.Start reads the first rows
		AddRow (Vector3.zero, Vector3.forward);
		for (int i = 0; i < rowsAhead; i++)
			AddNextRow ();
	}

	public Vector3 GetDirections (int index)
	{
		return rows [current + index].direction;
	}

	public Vector3 GetRowStartPosition (int index)
	{
		return rows [index].start;
	}

	public void CornerPassed ()
	{
		current++;
		AddNextRow ();

		//keep the row just left, its road is still under the car's tail
		while (current > 1) {
			Destroy (rows [0].root);
			rows.RemoveAt (0);
			current--;
		}

		GameManager.instance.CornerPassed ();
	}

	void AddRow (Vector3 start, Vector3 direction)
	{
		Row row = new Row ();
		row.start = start;
		row.direction = direction;
		row.length = Random.Range (minRowLength, maxRowLength);
		row.root = new GameObject ("Row");
		row.root.transform.SetParent (transform);
		rows.Add (row);

		Vector3 middle = start + direction * row.length / 2;
		Vector3 side = new Vector3 (direction.z, 0, -direction.x) * (roadWidth / 2 + 0.5f);
		Box (row.root, "Road", middle - Vector3.up * 0.5f, direction, new Vector3 (roadWidth, 1, row.length));
		Box (row.root, "Wall", middle + side + Vector3.up * wallHeight / 2, direction, new Vector3 (1, wallHeight, row.length));
		Box (row.root, "Wall", middle - side + Vector3.up * wallHeight / 2, direction, new Vector3 (1, wallHeight, row.length));
	}

	//ends the last row with a corner square and adds the row that leaves it
	void AddNextRow ()
	{
		Row last = rows [rows.Count - 1];
		Vector3 next = Vector3.forward;
		if (last.direction.z != 0)
			next = Random.value < 0.5f ? Vector3.right : -Vector3.right;

		Vector3 corner = last.start + last.direction * (last.length + roadWidth / 2);
		Vector3 wallOffset = Vector3.up * wallHeight / 2;
		Box (last.root, "Road", corner - Vector3.up * 0.5f, next, new Vector3 (roadWidth, 1, roadWidth));
		//walls on the two sides that neither row enters
		Box (last.root, "Wall", corner + last.direction * (roadWidth / 2 + 0.5f) + wallOffset, next, new Vector3 (1, wallHeight, roadWidth + 2));
		Box (last.root, "Wall", corner - next * (roadWidth / 2 + 0.5f) + wallOffset, last.direction, new Vector3 (1, wallHeight, roadWidth + 2));

		GameObject trigger = new GameObject ("Corner");
		trigger.tag = "Corner";
		trigger.transform.SetParent (last.root.transform);
		trigger.transform.position = corner + wallOffset;
		BoxCollider box = trigger.AddComponent<BoxCollider> ();
		box.isTrigger = true;
		box.size = new Vector3 (roadWidth, wallHeight, roadWidth);

		AddRow (corner + next * roadWidth / 2, next);
	}

	void Box (GameObject parent, string tag, Vector3 position, Vector3 direction, Vector3 size)
	{
		GameObject box = GameObject.CreatePrimitive (PrimitiveType.Cube);
		box.name = tag;
		box.tag = tag;
		box.transform.SetParent (parent.transform);
		box.transform.position = position;
		box.transform.rotation = Quaternion.LookRotation (direction, Vector3.up);
		box.transform.localScale = size;
	}
}
