/*
 * Works out which info bubbles a tank should show and builds the icon, text and tooltip callbacks
 * for each one. EvaluateRequiredBubbles reads the tank's system pool and node, its hosted animals,
 * the item boxes and the point sums on the calling thread, and reduces them to local flags. It
 * then queues a closure on RenderThread that, for each bubble type, either adds the bubble when it
 * is missing or asks the manager to remove that type. Each decision combines those flags with
 * global toggles on the world info bubble manager and with the currently selected tool, which
 * ToolIsNoTool, ToolHasSpec and ToolSpecSatisfies check. The Add methods store the configured
 * bubbles in the shared infoBubbleByKey dictionary, and their callbacks read live model data each
 * time they run rather than the flags captured here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InfoBubbleComponents
{
	public class Tank : AbstractInfoBubbleComponent
	{
		public Tank(Dictionary<string, InfoBubble> infoBubbleByKey, ObjectInfoBubbleManager manager) : base(infoBubbleByKey, manager)
		{
		}

		/// <summary>
		/// Model reads happen before RenderThread.Do so the queued closure only uses captured
		/// results, except the tool checks, which are read on the render side when the closure
		/// runs.
		/// </summary>
		public override void EvaluateRequiredBubbles(ObjectData cachedObject)
		{
			SystemPool tankPool = cachedObject.model.systemManager.GetPoolByNodeObject(cachedObject);
			SystemNode tankNode = cachedObject.model.systemManager.GetNode(cachedObject);

			// Equality is not over capacity. For example, a biosize of 120 in a volume of 100 sets
			// the flag, but 100 in 100 does not.
			bool overCapacity = tankNode.biosize > tankNode.volume;
			// A value of -1 is treated as "no value" by the mood check in the render closure, so
			// that bubble is then removed.
			int lowestHealth = cachedObject.hosting.GetLowestHealth();

			// Each flag latches to true once any hosted animal triggers it, and the leading !flag
			// test in each condition skips further checks for that flag.
			bool lowWaterQuality = false;
			bool lowHeating = false;
			bool lowChilling = false;
			foreach (ObjectData hostedObject in cachedObject.hosting.GetObjectsHostedOnMe())
			{
				if (hostedObject.animal != null)
				{
					// The pool's water quality is rounded before the comparison with the integer
					// requirement. For example, 69.6 rounds to 70 and meets a requirement of 70,
					// while 69.4 rounds to 69 and sets lowWaterQuality.
					if (!lowWaterQuality && Mathf.RoundToInt(tankPool.currentWaterQuality) < hostedObject.animal.GetRequiredWaterQuality())
						lowWaterQuality = true;

					// heatChill is treated as signed: a tropical animal needs heatChill of at
					// least the pool volume. For example, volume 200 with heatChill 150 sets
					// lowHeating.
					if (!lowHeating && hostedObject.animal.IsTropical() && tankPool.heatChill < tankPool.volume)
						lowHeating = true;

					// Cold-water animals need the negated heatChill to reach the volume. With
					// heatChill -250 and volume 200, 250 < 200 is false, so the flag stays clear;
					// a positive heatChill always sets it.
					if (!lowChilling && hostedObject.animal.IsColdwater() && -tankPool.heatChill < tankPool.volume)
						lowChilling = true;
				}
			}

			bool lowLighting = !cachedObject.tank.IsSufficientlyLit();

			// The same satisfaction test runs three times, each with its own pair of counting
			// delegates for plants, rocks and caves.
			bool lowPlant = !cachedObject.tank.IsAquascapingSatisfied(TankData.CountLikesPlant, TankData.CountHowManyPlant);

			bool lowRock = !cachedObject.tank.IsAquascapingSatisfied(TankData.CountLikesRock, TankData.CountHowManyRock);

			bool lowCave = !cachedObject.tank.IsAquascapingSatisfied(TankData.CountLikesCave, TankData.CountHowManyCave);

			// itemsRequiredInTank ends up holding each food type that no in-world item box
			// contains. itemsSeenDuringLoop makes sure each food type is searched for only once,
			// however many animals share it.
			HashSet<string> itemsRequiredInTank = new HashSet<string>();
			HashSet<string> itemsSeenDuringLoop = new HashSet<string>();
			foreach (ObjectData hostedObject in cachedObject.hosting.GetObjectsHostedOnMe())
			{
				if (hostedObject.animal == null)
					continue;

				string foodType = hostedObject.animal.GetFoodType();

				// Animals with no food type are skipped, so they never make an entry.
				if (foodType == null || itemsSeenDuringLoop.Contains(foodType))
					continue;

				itemsSeenDuringLoop.Add(foodType);
				itemsRequiredInTank.Add(foodType);

				// The food type is removed as soon as one in-world box contains it. The break
				// stops the scan, because further matches would change nothing.
				foreach (ObjectData objectData in cachedObject.model.GetObjectsByHasSpec("itemBox"))
				{
					if (objectData.itemBox.ContainsItem(foodType) && objectData.inGameWorld)
					{
						itemsRequiredInTank.Remove(foodType);
						break;
					}
				}
			}

			// showPoints becomes true if any point sum is positive. Sums that are all zero or
			// negative leave it false, and the points bubble is then removed.
			PointValueSet pointSums = cachedObject.pointGenerator.GetPointSums();
			bool showPoints = false;

			foreach (float value in pointSums.Values)
			{
				if (value > 0)
				{
					showPoints = true;
					break;
				}
			}

			// Every block in this closure uses the same pattern: when its condition holds, the
			// bubble is created only if its key is absent, so it is not rebuilt on each
			// evaluation; otherwise manager.RemoveType is called for that type.
			RenderThread.Do(() =>
			{
				////////////////////
				// INFO BUBBLES
				////////////////////

				/**
				 * Capacity bubble
				 */
				if ((!SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolSpecSatisfies(spec => spec.animal != null && spec.immobile == null)) || overCapacity || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.sizeBubblesAlwaysOn)
				{
					// Capacity shows while the tool carries a mobile animal spec (unless warnings
					// are always off), whenever the tank is over capacity, or when size bubbles
					// are forced on.
					if (!infoBubbleByKey.ContainsKey(Type.Capacity))
						AddCapacity();
				}
				else
				{
					manager.RemoveType(Type.Capacity);
				}

				/**
				 * Mechanical bubble
				 */
				if (ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.mechanical != 0))
				{
					// The chemistry bubbles here are tool-driven only: each appears while the
					// tool's spec has a nonzero value of that kind, and is removed when the tool
					// is NoTool or any other tool.
					if (!infoBubbleByKey.ContainsKey(Type.Mechanical))
						AddMechanical();
				}
				else
				{
					manager.RemoveType(Type.Mechanical);
				}

				/**
				 * Skimming bubble
				 */
				if (ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.skimming != 0))
				{
					if (!infoBubbleByKey.ContainsKey(Type.Skimming))
						AddSkimming();
				}
				else
				{
					manager.RemoveType(Type.Skimming);
				}

				/**
				 * Nitrate Reacting bubble
				 */
				if (ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.nitrateReacting != 0))
				{
					if (!infoBubbleByKey.ContainsKey(Type.NitrateReacting))
						AddNitrateReacting();
				}
				else
				{
					manager.RemoveType(Type.NitrateReacting);
				}

				/**
				 * UV bubble
				 */
				if (ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.uvSterilising != 0))
				{
					if (!infoBubbleByKey.ContainsKey(Type.UV))
						AddUV();
				}
				else
				{
					manager.RemoveType(Type.UV);
				}

				/**
				 * Show mood bubble if it's worth it
				 */
				if (lowestHealth != -1 && lowestHealth < Parameters.values.showMoodBubbleThreshold)
				{
					// This is reached only when a real health value exists and it is below the
					// configured threshold.
					if (!infoBubbleByKey.ContainsKey(Type.Mood))
						AddMood();
				}
				else
				{
					manager.RemoveType(Type.Mood);
				}

				/**
				 * Show water quality bubble if it's worth it
				 */
				if (lowWaterQuality && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && (ToolIsNoTool() || ToolSpecSatisfies(spec => spec.chemistry != null)))
				{
					// Low water quality shows only when warnings are enabled and either no tool is
					// held or the tool's spec has any chemistry at all.
					if (!infoBubbleByKey.ContainsKey(Type.WaterQuality))
						AddWaterQuality();
				}
				else
				{
					manager.RemoveType(Type.WaterQuality);
				}

				/**
				 * Show heating bubble if it's worth it
				 */
				if (lowHeating && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool()
				    || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.heating != 0))
				{
					// Because && binds tighter than ||, a tool with nonzero heating shows this
					// bubble even when heating is adequate or warnings are always off.
					if (!infoBubbleByKey.ContainsKey(Type.Heating))
						AddHeating();
				}
				else
				{
					manager.RemoveType(Type.Heating);
				}

				/**
				 * Show chilling bubble if it's worth it
				 */
				if (lowChilling && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool()
				    || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.chilling != 0))
				{
					// Same precedence as heating: a chilling tool spec alone is enough to show the
					// bubble.
					if (!infoBubbleByKey.ContainsKey(Type.Chilling))
						AddChilling();
				}
				else
				{
					manager.RemoveType(Type.Chilling);
				}

				/**
				 * Show lighting bubble if it's worth it
				 */
				if (lowLighting && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool()
				    || ToolSpecSatisfies(spec => spec.chemistry != null && spec.chemistry.light != 0))
				{
					// Same precedence: a spec with nonzero light shows the lighting bubble
					// whatever the current light level.
					if (!infoBubbleByKey.ContainsKey(Type.Lighting))
						AddLighting();
				}
				else
				{
					manager.RemoveType(Type.Lighting);
				}

				/**
				 * Show aquascaping plants bubble if it is worth it
				 */
				if (lowPlant && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool()
				    || ToolSpecSatisfies(spec =>
				    {
					    // The plant, rock and cave checks ask the spec for its AnimalStats through
					    // an event. A spec without stats, or without the relevant field, does not
					    // match.
					    AnimalStats animalStats = spec.Get<AnimalStats>(Events.GetAnimalStats);
					    return animalStats != null && animalStats.isPlant != null;
				    }))
				{
					if (!infoBubbleByKey.ContainsKey(Type.Plant))
						AddPlant();
				}
				else
				{
					manager.RemoveType(Type.Plant);
				}

				/**
				 * Show aquascaping rocks bubble if it is worth it
				 */
				if (lowRock && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool()
				    || ToolSpecSatisfies(spec =>
				    {
					    AnimalStats animalStats = spec.Get<AnimalStats>(Events.GetAnimalStats);
					    return animalStats != null && animalStats.isRock != null;
				    }))
				{
					if (!infoBubbleByKey.ContainsKey(Type.Rock))
						AddRock();
				}
				else
				{
					manager.RemoveType(Type.Rock);
				}

				/**
				 * Show aquascaping caves bubble if it is worth it
				 */
				if (lowCave && !SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.warningsAlwaysOff && ToolIsNoTool()
				    || ToolSpecSatisfies(spec =>
				    {
					    AnimalStats animalStats = spec.Get<AnimalStats>(Events.GetAnimalStats);
					    return animalStats != null && animalStats.isCave != null;
				    }))
				{
					if (!infoBubbleByKey.ContainsKey(Type.Cave))
						AddCave();
				}
				else
				{
					manager.RemoveType(Type.Cave);
				}

				/**
				 * Show point bubble if it's worth it
				 */
				if (showPoints && (ToolHasSpec("animal") || ToolHasSpec("scenery") || SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.pointBubblesAlwaysOn))
				{
					// Points need a positive sum and either a held animal or scenery spec, or the
					// always-on toggle.
					if (!infoBubbleByKey.ContainsKey(Type.Points))
						AddPoints();
				}
				else
				{
					manager.RemoveType(Type.Points);
				}

				/**
				 * Always show view rate bubble if it is opted for
				 */
				if (SingletonPrefab<Backbone>.instance.worldUI.infoBubbleManager.viewRateOn)
				{
					// View rate depends only on the global toggle, not on the tank's state or the
					// tool.
					if (!infoBubbleByKey.ContainsKey(Type.ViewRate))
						AddViewRate();
				}
				else
				{
					manager.RemoveType(Type.ViewRate);
				}
			});
		}

		/// <summary>
		/// This compares references with the NoTool singleton instance.
		/// </summary>
		private static bool ToolIsNoTool()
		{
			return SingletonPrefab<Backbone>.instance.control.currentTool == NoTool.instance;
		}

		/// <summary>
		/// For PlaceTool and CarryTool the check is delegated to their CurrentSpecHasSpec; the
		/// PipeConnectorTool case also requires a current object. Any other tool yields false.
		/// </summary>
		private bool ToolHasSpec(string specName)
		{
			return SingletonPrefab<Backbone>.instance.control.currentTool == PlaceTool.instance && PlaceTool.instance.CurrentSpecHasSpec(specName) ||
			       SingletonPrefab<Backbone>.instance.control.currentTool == CarryTool.instance && CarryTool.instance.CurrentSpecHasSpec(specName) ||
			       SingletonPrefab<Backbone>.instance.control.currentTool == PipeConnectorTool.instance && PipeConnectorTool.instance.currentObject != null && PipeConnectorTool.instance.currentObject.HasSpec(specName);
		}

		/// <summary>
		/// The predicate is called on the spec of the active tool: PlaceTool passes its currentSpec
		/// directly, while CarryTool and PipeConnectorTool need a current object. NoTool and other
		/// tools return false without calling the predicate.
		/// </summary>
		private bool ToolSpecSatisfies(Func<ObjectSpec, bool> satisfies)
		{
			if (SingletonPrefab<Backbone>.instance.control.currentTool == PlaceTool.instance)
			{
				return satisfies(PlaceTool.instance.currentSpec);
			}
			if (SingletonPrefab<Backbone>.instance.control.currentTool == CarryTool.instance && CarryTool.instance.currentObject != null)
			{
				return satisfies(CarryTool.instance.currentObject.GetSpec());
			}
			if (SingletonPrefab<Backbone>.instance.control.currentTool == PipeConnectorTool.instance && PipeConnectorTool.instance.currentObject != null)
			{
				return satisfies(PipeConnectorTool.instance.currentObject.GetSpec());
			}
			return false;
		}

		/// <summary>
		/// These hex colour strings are passed to SetColor: badColor for unmet requirements and
		/// goodColor for met ones.
		/// </summary>
		public const string badColor = "FF614CFF";
		public const string goodColor = "9DE8B0FF";

		public static string specName = "tank";

		private void AddCapacity()
		{
			// The text shows biosize against node volume. It gets goodColor only when biosize
			// exactly equals the tank's own volume and is otherwise left uncoloured. For example,
			// 100 against 100 is coloured, and 80 against 100 is plain.
			infoBubbleByKey[Type.Capacity] = manager.GetInfoBubble(Type.Capacity).SetGetIcon(objectData => "size_o").SetGetText(objectData =>
			{
				try
				{
					// The node lookup runs inside try because the tank's node can be missing. On
					// failure the exception is logged and the bubble shows empty text instead of
					// throwing.
					SystemNode node = ModelThread.model.systemManager.GetNode(objectData);
					if (node.biosize == objectData.tank.GetVolume())
					{
						return "{0} / {1}".Insert(node.biosize.ToString("0"), node.volume.ToString("0")).SetColor(goodColor);
					}
					return "{0} / {1}".Insert(node.biosize.ToString("0"), node.volume.ToString("0"));
				}
				catch (Exception e)
				{
					Debug.LogException(new Exception("Tank did not seem to have a system node. Multithread error on removal?", e));
					return string.Empty;
				}
			}).SetGetTooltip(objectData => SS.Get("capacityHover", objectData.tank.GetVolume()));
		}

		private void AddMechanical()
		{
			// Each chemistry bubble reads the pool's current value every time its text is
			// requested and formats it with no decimals.
			infoBubbleByKey[Type.Mechanical] = manager.GetInfoBubble(Type.Mechanical).SetGetIcon(objectData => "mechanical_o").SetGetText(
				objectData => ModelThread.model.systemManager.GetPoolByNodeObject(objectData).mechanical.ToString("0"));
		}

		private void AddSkimming()
		{
			infoBubbleByKey[Type.Skimming] = manager.GetInfoBubble(Type.Skimming).SetGetIcon(objectData => "skimming_o").SetGetText(
				objectData => ModelThread.model.systemManager.GetPoolByNodeObject(objectData).skimming.ToString("0"));
		}

		private void AddNitrateReacting()
		{
			infoBubbleByKey[Type.NitrateReacting] = manager.GetInfoBubble(Type.NitrateReacting).SetGetIcon(objectData => "nitrateReacting_o").SetGetText(
				objectData => ModelThread.model.systemManager.GetPoolByNodeObject(objectData).nitrateReacting.ToString("0"));
		}

		private void AddUV()
		{
			infoBubbleByKey[Type.UV] = manager.GetInfoBubble(Type.UV).SetGetIcon(objectData => "uvSterilising_o").SetGetText(
				objectData => ModelThread.model.systemManager.GetPoolByNodeObject(objectData).uvSterilising.ToString("0"));
		}

		private void AddMood()
		{
			// The substitute object is the hosted object with the lowest health. Clicking opens a
			// window for objectData, and the tooltip uses its name and the worst problem reported
			// by its animal.
			infoBubbleByKey[Type.Mood] = manager.GetInfoBubble(Type.Mood)
			                                    .SetGetSubstituteObject(objectData => objectData.hosting.GetLowestHealthObject())
			                                    .SetGetModel(objectData => objectData.specId)
			                                    .SetGetIcon(objectData => "risk_of_death")
			                                    .SetGetIconAnchor(objectData => new []{-0.05f, 0.4f, 0f, 0.45f})
			                                    .SetGetTooltip(objectData => SS.Get("lowHealthTooltip", objectData.name, objectData.animal.GetWorstProblem()))
			                                    .SetOnClick(objectData =>
			                                    {
				                                    SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(objectData);
			                                    });
		}

		private void AddWaterQuality()
		{
			infoBubbleByKey[Type.WaterQuality] = manager.GetInfoBubble(Type.WaterQuality).SetGetIcon(objectData => "water_o")
			                                            .SetGetText(delegate(ObjectData objectData)
			                                            {
				                                            // The requirement is the highest among hosted
				                                            // animals, and 0 if there are none. For example,
				                                            // animals needing 60 and 75 give 75.
				                                            int reqWaterQual = 0;
				                                            foreach (ObjectData hostedObject in objectData.hosting.GetObjectsHostedOnMe())
				                                            {
					                                            if (hostedObject.animal != null)
						                                            reqWaterQual = Mathf.Max(hostedObject.animal.GetRequiredWaterQuality(), reqWaterQual);
				                                            }

				                                            // The current quality is inserted unrounded here,
				                                            // unlike in the rounded test that raised the flag.
				                                            // The text is always badColor because the bubble
				                                            // normally appears only when quality is low.
				                                            return ("{0} / {1}"
				                                                    .Insert(ModelThread.model.systemManager.GetPoolByNodeObject(objectData).currentWaterQuality, reqWaterQual))
				                                                   .SetColor(badColor);
			                                            })
			                                            .SetGetTooltip(objectData =>
			                                            {
				                                            string text = SS.Get("lowWaterQuality");
				                                            return text;
			                                            });
		}

		private void AddHeating()
		{
			infoBubbleByKey[Type.Heating] = manager.GetInfoBubble(Type.Heating).SetGetIcon(objectData => "heating_o").SetGetText(
				objectData =>
				{
					SystemPool pool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
					// This uses the same test as lowHeating. For example, 150 / 200 is bad, and
					// 200 / 200 or higher is good.
					if (pool.heatChill < pool.volume)
						return ("{0} / {1}".Insert(pool.heatChill.ToString("0"), pool.volume.ToString("0"))).SetColor(badColor);
					return "{0} / {1}".Insert(pool.heatChill.ToString("0"), pool.volume.ToString("0")).SetColor(goodColor);
				}).SetGetTooltip(objectData =>
			{
				SystemPool pool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);

				string text;

				if (pool.heatChill < pool.volume)
					text = SS.Get("lowHeating");
				else
					text = SS.Get("heatingTooltip");

				return text;
			});
		}

		private void AddChilling()
		{
			infoBubbleByKey[Type.Chilling] = manager.GetInfoBubble(Type.Chilling).SetGetIcon(objectData => "chilling_o").SetGetText(
				objectData =>
				{
					SystemPool pool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);
					// heatChill is negated so that chilling shows as a positive amount. For
					// example, heatChill -250 with volume 200 displays "250 / 200" in goodColor.
					if (-pool.heatChill < pool.volume)
						return "{0} / {1}".Insert((-pool.heatChill).ToString("0"), pool.volume.ToString("0")).SetColor(badColor);
					return "{0} / {1}".Insert((-pool.heatChill).ToString("0"), pool.volume.ToString("0")).SetColor(goodColor);
				}).SetGetTooltip(objectData =>
			{
				SystemPool pool = ModelThread.model.systemManager.GetPoolByNodeObject(objectData);

				if (-pool.heatChill < pool.volume)
					return SS.Get("lowChilling");
				return SS.Get("chillingTooltip");
			});
		}

		private void AddLighting()
		{
			infoBubbleByKey[Type.Lighting] = manager.GetInfoBubble(Type.Lighting).SetGetIcon(objectData => "light_o").SetGetText(
				objectData =>
				{
					SystemNode node = objectData.model.systemManager.GetNode(objectData);
					// The requirement is the tank's highest lighting requirement. The text is bad
					// when the node's light is below it, for example 3 / 5, and good at or above
					// it.
					int lightReq = objectData.tank.HighestLightingReq();
					return ("{0} / {1}".Insert(node.light.ToString("0"), lightReq.ToString("0")))
						.SetColor(node.light < lightReq ? badColor : goodColor);
				}).SetGetTooltip(objectData =>
			{
				SystemNode node = objectData.model.systemManager.GetNode(objectData);
				int lightReq = objectData.tank.HighestLightingReq();

				string text;

				if (node.light < lightReq)
					text = SS.Get("lowLighting");
				else
					text = SS.Get("lightingTooltip");

				return text;
			});
		}

		private void AddPlant()
		{
			infoBubbleByKey[Type.Plant] = manager.GetInfoBubble(Type.Plant).SetGetIcon(objectData => "plant_o").SetGetText(
				objectData =>
				{
					// The text puts the needed count first and the liked count second. It is good
					// when needed is at least liked, so 3/2 is good and 1/2 is bad; the rock and
					// cave bubbles follow the same rule.
					objectData.tank.CountReqHowMany(TankData.CountLikesPlant, TankData.CountHowManyPlant, out int plantsLiked, out int plantsNeeded);
					return "{0}/{1}".Insert(plantsNeeded, plantsLiked).SetColor(plantsNeeded >= plantsLiked ? goodColor : badColor);
				}).SetGetTooltip(objectData =>
			{
				objectData.tank.CountReqHowMany(TankData.CountLikesPlant, TankData.CountHowManyPlant, out int plantsLiked, out int plantsNeeded);
				return SS.Get("aquascapingBubbleTooltip", "plant", plantsNeeded, plantsLiked);
			});
		}

		private void AddRock()
		{
			infoBubbleByKey[Type.Rock] = manager.GetInfoBubble(Type.Rock).SetGetIcon(objectData => "rock_o").SetGetText(
				objectData =>
				{
					objectData.tank.CountReqHowMany(TankData.CountLikesRock, TankData.CountHowManyRock, out int rocksLiked, out int rocksNeeded);
					return "{0}/{1}".Insert(rocksNeeded, rocksLiked).SetColor(rocksNeeded >= rocksLiked ? goodColor : badColor);
				}).SetGetTooltip(objectData =>
			{
				objectData.tank.CountReqHowMany(TankData.CountLikesRock, TankData.CountHowManyRock, out int rocksLiked, out int rocksNeeded);
				return SS.Get("aquascapingBubbleTooltip", "rock", rocksNeeded, rocksLiked);
			});
		}

		private void AddCave()
		{
			infoBubbleByKey[Type.Cave] = manager.GetInfoBubble(Type.Cave).SetGetIcon(objectData => "cave_o").SetGetText(
				objectData =>
				{
					objectData.tank.CountReqHowMany(TankData.CountLikesCave, TankData.CountHowManyCave, out int cavesLiked, out int cavesNeeded);
					return "{0}/{1}".Insert(cavesNeeded, cavesLiked).SetColor(cavesNeeded >= cavesLiked ? goodColor : badColor);
				}).SetGetTooltip(objectData =>
			{
				objectData.tank.CountReqHowMany(TankData.CountLikesCave, TankData.CountHowManyCave, out int cavesLiked, out int cavesNeeded);
				return SS.Get("aquascapingBubbleTooltip", "cave", cavesNeeded, cavesLiked);
			});
		}

		private void AddPoints()
		{
			infoBubbleByKey[Type.Points] = manager.GetInfoBubble(Type.Points).SetGetText(objectData =>
			{
				string text = string.Empty;
				// Each point type except Prestige and NegPrestige gives one "value + sprite" line,
				// with a newline before every entry after the first. Zero values are not filtered
				// out here.
				PointValueSet pointValues = objectData.pointGenerator.GetPointSums();
				foreach (PointType pointType in pointValues.Keys)
				{
					if (pointType == PointType.Prestige || pointType == PointType.NegPrestige)
						continue;

					if (text != string.Empty)
						text += "\n";
					text += "{0}{1}".Insert(pointValues[pointType].ToString("0"), Utility.TextSprite(ResourceData.nameByPointType[pointType]));
				}
				return text;
			});
		}


		private void AddViewRate()
		{
			// The view rate is read live from the player's view rate manager and shown with a
			// percent sign, while the tooltip also includes the object's name.
			infoBubbleByKey[Type.ViewRate] = manager.GetInfoBubble(Type.ViewRate)
			                                        .SetGetIcon(objectData => "viewrate_o")
			                                        .SetGetText(objectData => objectData.model.playerData.viewRateManager.GetViewRate(objectData) + "%")
			                                        .SetGetTooltip(objectData => SS.Get("viewRateBubbleTooltip", objectData.model.playerData.viewRateManager.GetViewRate(objectData), objectData.name));
		}
	}
}
