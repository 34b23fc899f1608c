/*
 * Spawns up to spec.count free objects at its own position and angle, one each time a random
 * countdown runs out.
 */
using UnityEngine;

public class CreatorData : ObjectDataChild
{
	public int counter;

	public int period;

	private CreatorSpec spec;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Create, Create);
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);
		spec = o.GetSpec().creator;
	}

	private void Create()
	{
		SetNewPeriodValue();
	}

	private void SetNewPeriodValue()
	{
		period = o.model.RandomRange(spec.period[0], spec.period[1]);
	}

	private void Update()
	{
		if (counter >= spec.count)
		{
			return;
		}
		// Counts down by game speed; e.g. a period of 5 at speed 2 spawns on the third update.
		period -= ModelThread.GetGameSpeed();
		if (period <= 0)
		{
			CreateObject();
			counter++;
			SetNewPeriodValue();
		}
	}

	private void CreateObject()
	{
		o.model.CreateFree(spec.creates, o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
	}
}
