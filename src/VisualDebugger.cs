/*
 * Draws pathfinding debug overlays in the world: tile highlights, rotated edge markers, point
 * markers and floating number labels. Some methods read the model inside ModelThread.Do, build a
 * separate collection or Clone from it, and then draw inside RenderThread.Do. Others read
 * ModelThread.model directly on the calling thread. Every marker comes from GetPrefab and every
 * label from PlotText, and each is recorded so that ResetHighlights and ResetTexts can return it
 * before the next drawing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VisualDebugger
{
	/// <summary>
	/// Holds every VisualObject that GetPrefab has handed out, so a plotted marker stays in place
	/// until ResetHighlights recycles it.
	/// </summary>
	HashSet<VisualObject> occupyHighlights = new HashSet<VisualObject>();

	/// <summary>
	/// Holds the labels made by PlotText, so that ResetTexts can return them to the float text
	/// pool.
	/// </summary>
	HashSet<FloatText> floatTexts = new HashSet<FloatText>();

	bool showReservedCoords = false;

	/// <summary>
	/// UID of the guest whose sector visit counts are drawn; it is set back to 0 once the model no
	/// longer returns an object for it.
	/// </summary>
	public int guestUID = 0;

	int timer = 0;

	/// <summary>
	/// Picks a sector modulo the sector count, so 7 with 5 sectors shows sectors[2].
	/// </summary>
	int sectorCounter = 0;

	public GameObject parent = new GameObject("VisualDebugger");

	public List<MonoBehaviour> toDestroy = new List<MonoBehaviour>();

	internal void Update()
	{
	}

	private void DrawSectorVisitCounts()
	{
		ModelThread.Do(delegate()
		{
			ObjectData guest = ModelThread.model.GetObjectByUID(guestUID);
			if(guest != null)
			{
				
				// The render delegate iterates svc, the result of CloneDictionary, rather than the
				// guest's own dictionary.
				Dictionary<string,int> svc = guest.free.move.sectorVisitCounts.CloneDictionary();
				RenderThread.Do(delegate()
				{
					ResetTexts();
					foreach(string key in svc.Keys)
					{
						int[] corners = Sector.GetTopLeftBottomRight(key);
						// average of rl and tl gives column, rows also
						Coord center = new Coord((corners[1]+corners[3])/2,(corners[0]+corners[2])/2); 
						PlotText(center,svc[key].ToString());
					}
				});
			}
			else
			{
				guestUID = 0;
				RenderThread.Do(delegate()
				{
					ResetTexts();
				});
			}
		});
	}
	private void DebugFloorGrid()
	{
		ResetHighlights();
		// Array indices are offsets from grid.minCoord, and only cells equal to 0 are highlighted.
		ushort[,] notStairs = ModelThread.model.pathfinding.grid.GetBitArray();
		for(int m=0;m<notStairs.GetLength(0);m++)
		{
			for(int n=0;n<notStairs.GetLength(1);n++)
			{
				if(notStairs[m,n] == 0)
				{
					PlotCoord(new Coord(m,n) + ModelThread.model.pathfinding.grid.minCoord, "occupiedHighlight", null);
				}
			}
		}
	}

	private void PrintHeight()
	{
		// get mouse position
		Vector3 mPos = SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos;
		// Rounds to the nearest tile, with world x as m and z as n, matching the Vector3(m,0,n)
		// used by PlotCoord.
		int m = Mathf.RoundToInt(mPos.x);
		int n = Mathf.RoundToInt(mPos.z);
		int h = (int)ModelThread.model.pathfinding.grid.GetHeight(m,n);
		Debug.Log("height = " + h);
	}

	private void DebugReservedCoords()
	{
		ModelThread.Do(delegate()
		{
			// need to copy this hashset before passing it to parallelized RenderThread
			if(ModelThread.model != null && ModelThread.model.pathfinding != null && ModelThread.model.pathfinding.reservedTargetCoords != null)
			{
				// The Dictionary constructor copies the entries, so the render delegate never
				// enumerates the live reservation map. Each highlight is tagged with the reserving
				// object's name.
				var s = new Dictionary<Coord,ObjectData>(ModelThread.model.pathfinding.reservedTargetCoords);
				RenderThread.Do(delegate()
				{
					ResetHighlights();
					foreach(Coord c in s.Keys)
					{
						PlotCoord(c, "reservedHighlight", s[c].name);
					}
				});
			}
		});
	}

	internal void PrintPathfind(MoveData.Pathfind pathfind)
	{
		// The Queue is filled on the caller's thread, so the render delegate reads only this copy
		// of the path.
		Queue<Coord> path = new Queue<Coord>(pathfind.path);
		RenderThread.Do(delegate()
		{
			ResetHighlights();
			foreach(Coord c in path)
			{
				PlotCoord(c, "reservedHighlight", null);
			}
		});
	}


	private void DebugSectorMapRays()
	{
		ResetHighlights();
		SectorMap sm = ModelThread.model.pathfinding.sectorMap;
		for(int m=sm.minM;m<sm.maxM;m++)
		{
			for(int n=sm.minN;n<sm.maxN;n++)
			{
				// Upper bounds are exclusive. Flag 32 draws a marker at angle 90 and flag 64 at
				// angle 0, the same mapping DebugEdgeMap uses.
				if(sm.grid.ContainsFlag(m,n,32)) PlotEdge(new Coord(m, n), "edgeSector", 90);
				if(sm.grid.ContainsFlag(m,n,64)) PlotEdge(new Coord(m, n), "edgeSector", 0);
			}
		}
	}

	private void DebugSectorMap()
	{
		ResetHighlights();
		SectorMap sm = ModelThread.model.pathfinding.sectorMap;
		// With an empty sector list, the modulo throws DivideByZeroException.
		Sector s = sm.sectors[sectorCounter%sm.sectors.Count];
		// plot sector tiles
		for(int m=s.left;m<=s.right;m++)
		{
			for(int n=s.top;n<=s.bottom;n++)
			{
				PlotCoord(m,n,"occupiedHighlight");
			}
		}
		// plot range neighbors tiles
		foreach(Sector adj in s.adjacents.Keys)
		{
			Debug.Log("s.adjacents[adj] = " + s.adjacents[adj]);
			// Each adjacent sector is plotted s.adjacents[adj] times, stacking duplicate markers
			// on its tiles; a value of 0 plots none.
			for(int i=0;i<s.adjacents[adj];i++)
			{
				for(int m=adj.left;m<=adj.right;m++)
				{
					for(int n=adj.top;n<=adj.bottom;n++)
					{
						PlotCoord(m,n,"rangeSquare");
					}
				}
			}
		}
		Debug.Log("Sector " + s + " has " + s.adjacents.Count + " adjacent sectors.");
	}


	private void DebugEdgeMap()
	{
		ModelThread.Do(delegate()
		{
			Grid grid = ModelThread.model.pathfinding.grid.Clone();
			RenderThread.Do(delegate()
			{
				ResetHighlights();
				for(int m=grid.minCoord.m;m<grid.minCoord.m+grid.GetMLength();m++)
				{
					for(int n=grid.minCoord.n;n<grid.minCoord.n+grid.GetNLength();n++)
					{
						// Without flag 1 the tile gets one empty marker. Otherwise flags 2/8/32
						// pick the angle-90 marker and 4/16/64 the angle-0 one, in that priority,
						// and a failed height check toward m+1 or n+1 falls back to blocked.
						if(!grid.ContainsFlag(m,n,1))
						{
							PlotEdge(new Coord(m,n), "emptyHighlight", 90);
						} else
						{
							// prioritze highlights: blocked, staff, sector below
							if(grid.ContainsFlag(m,n,2)) PlotEdge(new Coord(m,n), "edgeBlocked", 90);
							else if(grid.ContainsFlag(m,n,8)) PlotEdge(new Coord(m,n), "edgeStaff", 90);
							else if(grid.ContainsFlag(m,n,32)) PlotEdge(new Coord(m,n), "edgeSector", 90);
							else if(!grid.HeightBetweenWalkable(m,n,m+1,n)) PlotEdge(new Coord(m,n), "edgeBlocked", 90);
							// This starts a separate chain, so one tile can show both edges.
							if(grid.ContainsFlag(m,n,4)) PlotEdge(new Coord(m,n), "edgeBlocked", 0);
							else if(grid.ContainsFlag(m,n,16)) PlotEdge(new Coord(m,n), "edgeStaff", 0);
							else if(grid.ContainsFlag(m,n,64)) PlotEdge(new Coord(m,n), "edgeSector", 0);
							else if(!grid.HeightBetweenWalkable(m,n,m,n+1)) PlotEdge(new Coord(m,n), "edgeBlocked", 0);
						}
					}
				}
			});
		});

	}

	public void PlotCoord(Coord c, string prefab, string tag = null)
	{
		VisualObject vo = GetPrefab(prefab);
		vo.transform.position = new Vector3(c.m,0,c.n);
		if(tag != null)
		{
			vo.debugString = tag;
		}
	}

	public void PlotCoord(int m, int n, string prefab)
	{
		VisualObject vo = GetPrefab(prefab);
		vo.transform.position = new Vector3(m,0,n);
	}

	private void PlotEdge(Coord c, string prefab, int angle)
	{
		VisualObject vo = GetPrefab(prefab);
		vo.transform.position = new Vector3(c.m,0,c.n);
		// Rotating about y selects which tile edge the marker lies on.
		vo.transform.eulerAngles = new Vector3(0,angle,0);	
	}

	private void PlotText(Coord center, string v)
	{
		FloatText ft = SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.CreateFloatText();
		ft.Text(v);
		ft.Color(Color.black);
		// Raised 0.3 above the tile and given the camera's rotation so the label faces the view.
		ft.transform.position = center.ToVector() + new Vector3(0,0.3f,0);
		ft.transform.SetParent(SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.transform);
		ft.transform.eulerAngles = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
		floatTexts.Add(ft);
	}

	public void PlotPoint(Vector3 pos)
	{
		VisualObject o = GetPrefab("point");
		o.transform.position = pos;
	}

	private VisualObject GetPrefab(string prefab)
	{
		VisualObject vo = SingletonPrefab<Backbone>.instance.gameScene.GetInstance(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[prefab]);
		// Registering here is what lets ResetHighlights remove every kind of marker.
		occupyHighlights.Add(vo);
		return vo;
	}

	public void ResetHighlights()
	{
		foreach(VisualObject vo in occupyHighlights)
		{
			vo.Recycle();
		}
		occupyHighlights.Clear();
		// Texts are cleared as well, while ResetTexts on its own leaves highlights in place.
		ResetTexts();
	}

	private void ResetTexts()
	{
		foreach(FloatText ft in floatTexts)
		{
			SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.textPool.ReturnToPool(ft);
		}
		floatTexts.Clear();
	}
}
