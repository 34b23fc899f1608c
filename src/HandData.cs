/*
 * Tracks the stack of objects the player is carrying. Picking up pushes a record of the object's
 * uid and, for objects in the world, its coord, angle and host, then removes the object from the
 * world. Placing pops the top record and hands the next object to the carry tool.
 * ReturnAllModelThread puts every carried object back where it was recorded and empties the stack;
 * this also happens at home time when a tank or animal is on top. handObjects caches the resolved
 * objects and is reset whenever the stack changes.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class HandData
{
    /// <summary>
    /// Placement record for one carried object. coord stays null unless the object had an immobile
    /// part, and hostUID stays 0 when there was no host.
    /// </summary>
    public class CarryData
	{
		public int uid;
		public Coord coord;
		public int angle;
        public int hostUID;

		public CarryData()
		{
		}
		public CarryData(ObjectData o)
		{
			uid = o.uid;
		}

		public CarryData SetCoordAndAngle(Coord c, int angle)
		{
			coord = c;
			this.angle = angle;
			return this;
		}

        public CarryData SetHost(ObjectData host)
        {
            hostUID = host.uid;
            return this;
        }

        /// <summary>
        /// Set for objects picked up from outside the game world. Returning them only refreshes the
        /// message views.
        /// </summary>
        public bool notInGameWorld = false;
	}

    public List<ObjectData> handObjects;
    private Model model;

	[JsonIgnore]
	public Stack<CarryData> hand = new Stack<CarryData>();

    public HandData() {

	}

    /// <summary>
    /// Must run before other members are used, since model is needed for every uid lookup and the
    /// home-time subscription is made here.
    /// </summary>
    public void Init(Model model)
    {
        this.model = model;
        model.dateAndTimeData.OnHomeTime += OnHomeTime; 
    }

    private void OnHomeTime()
    {
        // At home time, when the top of the hand is a tank or an animal, the whole hand is put
        // back and the carry tool deselected.
        if (this.hand.Count > 0)
        {
            ObjectData first = this.model.GetObjectByUID(this.hand.Peek().uid);
            if (first != null && (first.tank != null || first.animal != null) )
            {
                this.ReturnAllModelThread();

                RenderThread.Do(() =>{
                    CarryTool.instance.DeselectToolExternal();
                });
            }
        }
        
    }

    /// <summary>
    /// Adds an item to the HandData stack and removes it from the game world.
    /// </summary>
    /// <param name="o">The ObjectData to be put in the hand</param>
    public void AddObjectToHand(ObjectData o, MouseTool returnTool)
    {
        CarryData newData = new CarryData(o);

        if (!o.inGameWorld)
        {
            newData.notInGameWorld = true;
        }
        else
        {
            if (o.immobile != null)
            {
                // Only immobile objects keep a coord and angle, so only they are put back at an
                // exact spot on return.
                newData.SetCoordAndAngle(o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
            }
            if (o.hosting.hostObject != null)
            {
                newData.SetHost(o.hosting.hostObject);
            }
        }

        hand.Push(newData);
        handObjects = null;

        if (o.inGameWorld)
        {
            o.RemoveFromGameWorld();
        }
        
        CarryTool.instance.SetCurrentObjectModelThread(o, returnTool);

        RenderThread.Do(()=>{
            Backbone.instance.PlaySound("pick_up_object");
        });
    }

    internal void ItemPlacedFromHand()
    {
        if (hand.Count > 0)
        {
            hand.Pop();
            handObjects = null;
            // After the pop, the carry tool gets the new top object, or null when the hand is now
            // empty.
            CarryTool.instance.SetCurrentObjectModelThread(GetNextItemFromHand());
        }
    }

	public ObjectData GetNextItemFromHand()
	{
		if (hand.Count > 0)
		{
			return model.GetObjectByUID(hand.Peek().uid);
		}
		return null;
	}

    internal void CancelMove()
    {
        
    }

    /// <summary>
    /// Resolves uids in stack enumeration order, top first. The list is kept until the next push,
    /// pop or clear.
    /// </summary>
    internal List<ObjectData> GetObjectsInHand()
    {
        if(handObjects == null)
        {
            handObjects = new List<ObjectData>();
            foreach(CarryData data in hand)
            {
                handObjects.Add(model.GetObjectByUID(data.uid));
            }
        }

        return handObjects;
    }

    internal void ReturnAll()
    {
        ModelThread.Do(()=>{
            ReturnAllModelThread();
        });
    }

    private void ReturnAllModelThread(){
        bool newMessageGained = false;
        // Enumeration runs from the most recently picked object down. The host is attached before
        // the object is placed at its recorded coord, and only then does the object rejoin the
        // world.
        foreach(CarryData data in hand)
        {
            ObjectData o = model.GetObjectByUID(data.uid);
            if (data.notInGameWorld)
            {
                // The message windows are reloaded at most once per return, however many message
                // objects were carried.
                if(o.isFromMessage && !newMessageGained)
                {
                    newMessageGained = true;
                    
                    // Refresh message data here
                    RenderThread.Do(()=>{ 
                        Backbone.instance.gameUI.newMessage.Reload();
                        Backbone.instance.gameUI.messageWindow.Reload();
                    });
                }
            }
            else
            {
                o.Do(Events.ReturnedToPreviousPosition);
                if(data.hostUID != 0)
                {
                    ObjectData host = model.GetObjectByUID(data.hostUID);
                    o.Do(Events.AttachToHost, host);
                }
                if(data.coord != null)
                {
                    o.Do(Events.PlaceAtCoordWithAngle, data.coord, data.angle);
                }
                o.AddToGameWorld(true);
            }

            RenderThread.Do(()=>{
                if (o.sound != null)
                {
                    o.sound.PlayPlaceSound(o.GetVisualObject());
                }
            });
        }
        
        hand.Clear();
        handObjects = null;
    }

    internal bool AttemptPickUp(ObjectData objectToPickUp, MouseTool returnTool)
    {
        string objectCanBePickedUp = objectToPickUp.CanBePickedUp();
        // A null result means pickup is allowed; any other string is shown as a notification and
        // false is returned.
        if(objectCanBePickedUp == null)
        {
            if (objectToPickUp.isAlive && (objectToPickUp.inGameWorld || objectToPickUp.isFromMessage))
            {
                ModelThread.model.playerData.handData.AddObjectToHand(
                    objectToPickUp, returnTool
                );

            }
            // Returns true whenever pickup is allowed, even for an object that is dead or neither
            // in the world nor from a message, in which case nothing is added.
            return true;
        }
        else
        {
            RenderThread.Do(()=>{
                Backbone.instance.gameUI.notificationBox.SetNotification(objectCanBePickedUp, null);
            });
            return false;
        }
    }

    internal bool IsInHand(ObjectData o)
    {
        foreach(CarryData c in hand)
        {
            if (c.uid == o.uid)
            {
                return true;
            }
        }
        return false;
    }

    public ObjectData GetFirstObject()
    {
        if (hand.Count == 0)
        {
            return null;
        }

        return model.GetObjectByUID(hand.Peek().uid);
    }

    internal void RemoveFirstObjectFromGame()
    {
        // The object is read before the pop. Peek throws on an empty stack, so the hand must hold
        // at least one item.
        ObjectData firstObject = model.GetObjectByUID(hand.Peek().uid);
        ItemPlacedFromHand();
        model.RemoveObject(firstObject);
    }
}
