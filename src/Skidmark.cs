using System.Collections.Generic;
using UnityEngine;


[RequireComponent (typeof(MeshFilter))]
public class Skidmark : MonoBehaviour {
	
	//Require Every Frame To Keep Your Decal
	public bool emit = false;

	//Width of the Decal
	public float width = 0.2F;
	
	//How long will 1 Decal take before It automatically destroys?
	public float duration = 2;

	//Distance required to turn your decal on or off?
	public float minDist = 0.5F;
	
	//Colors!
	public Color startColor = Color.white;

	public Color endColor = Color.white;

	class Section
	{
		public Vector3 point;
		public Vector3 upDir;
		public float time;
	}
	
	/// <summary>
	/// Index 0 is the newest section; the oldest sections sit at the end and expire first.
	/// </summary>
	List<Section> sections = new List<Section> ();
	
	void LateUpdate ()
	{
		//Last Frame Section
		if (!emit && sections.Count == 0)
			return;
		
		Vector3 position = transform.position;
		float time = Time.time;
		
//		Remove Sections Inbetween
		while (sections.Count > 0 && time > sections[sections.Count - 1].time + duration)
			sections.RemoveAt (sections.Count - 1);
		
//		Add a new section if required
		if (emit)
		{
			// A new point is added only after moving more than minDist from the newest one; 0.5
			// gives a 0.25 squared threshold.
			if (sections.Count == 0 || (sections[0].point - position).sqrMagnitude > minDist * minDist)
			{
				Section section = new Section();
				section.point = position;
				// The strip is extended along the emitter's forward axis, so its width is offset
				// in that direction.
				section.upDir = transform.forward;
				section.time = time;
				sections.Insert (0, section);
			}
		}
		
		
//		Recreate The Mesh
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.Clear ();
		
		// A strip needs two sections; the mesh is left cleared below that.
		if (sections.Count < 2)
			return;

		Vector3[] sectionVertices = new Vector3[sections.Count * 2];
		Color[] sectionColors = new Color[sections.Count * 2];
		Vector2[] sectionUvs = new Vector2[sections.Count * 2];
		Matrix4x4 localSpaceTransform = transform.worldToLocalMatrix;
		for (int i = 0; i < sections.Count; i++)//UpdateSide Vertices, Colors and Uvs
		{
			Section section = sections [i];
			
//			Alpha the last section depending on how long it took to move the last section
			float alpha = 0;
			// The newest section is always fully startColor. The others fade by age: at duration
			// 2, a section 1 second old has alpha 0.5.
			if (i != 0)
				alpha = Mathf.Clamp01 ((Time.time - section.time) / duration);
			
			Vector3 sideDir = section.upDir;
			
			sectionVertices [i * 2 + 0] = localSpaceTransform.MultiplyPoint (section.point);
			sectionVertices [i * 2 + 1] = localSpaceTransform.MultiplyPoint (section.point + sideDir * width);
			
			sectionUvs [i * 2 + 0] = new Vector2 (alpha, 0);
			sectionUvs [i * 2 + 1] = new Vector2 (alpha, 1);
			
			Color color = Color.Lerp (startColor, endColor, alpha);
			sectionColors [i * 2 + 0] = color;
			sectionColors [i * 2 + 1] = color;
		}

		// Each adjacent pair of sections forms a quad of two triangles; with N sections there are
		// (N-1)*6 indices.
		int[] triangles = new int[(sections.Count - 1) * 2 * 3];//Generate Triangles
		for (int i = 0; i < triangles.Length / 6; i++) 
		{
			triangles [i * 6 + 0] = i * 2;
			triangles [i * 6 + 1] = i * 2 + 1;
			triangles [i * 6 + 2] = i * 2 + 2;
			
			triangles [i * 6 + 3] = i * 2 + 2;
			triangles [i * 6 + 4] = i * 2 + 1;
			triangles [i * 6 + 5] = i * 2 + 3;
		}
		
		// Vertices are assigned before triangles so the indices are within range when set.
		mesh.vertices = sectionVertices;
		mesh.colors = sectionColors;
		mesh.uv = sectionUvs;
		mesh.triangles = triangles;
	}
}
