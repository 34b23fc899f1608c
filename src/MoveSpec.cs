/*
 * Holds a mover's base speed and attaches a MoveData to objects lacking one.
 */
using UnityEngine;
using Newtonsoft.Json;

public class MoveSpec : AbstractObjectSpec {

	public float speed;

	public MoveSpec() {
	}

	public override void CreateData(ObjectData o) {
		if (o.free.move == null) {
			o.free.move = new MoveData();
		}
	}
}
