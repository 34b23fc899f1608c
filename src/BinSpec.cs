/// <summary>
/// Attaches bin data to objects that lack it; Load does nothing.
/// </summary>
public class BinSpec : AbstractObjectSpec {
	public int binTime;

	public override void Load(ObjectSpec spec) {
	}

	public override void CreateData(ObjectData o) {
		if (o.bin == null) {
			o.bin = new BinData();
		}
	}
}
