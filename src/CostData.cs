/*
 * Prices every object spec by adding a cost for each component it carries, such as tank volume,
 * filtration chemistry, pumps, seats, item boxes, animals, decorations and fixtures, then scales
 * the total by difficulty. Init fills the costBySpec cache through RecordCost and CalculateCost,
 * and the GetCost overloads only read that cache, so a spec that was never recorded makes them
 * throw. SetDifficulty sets the capital and running multipliers that CalculateCost and the salary
 * formula read. Costs already cached keep the multipliers that were in force when they were
 * computed. CalculateRealSalary turns a staff member's skill and talent levels into a daily wage
 * using the same running multiplier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Object = UnityEngine.Object;

public class CostData {
	private float globalCostFactor;
	private float perTankVolume, perMechanical, perSkimming, perNitrate, perUV, perHeating, perChilling, perLight;
	private float chemPowerUp;
	private float DifferentChemTypeMultiplier;
	private float reliabilityPower;
	private float linearChemistryCost;
	private Dictionary<int, float> perTileDiscount;
	private float perPumpRange;
	private float pumpPower;
	private Dictionary<PointType, float> perPointValue;
	private float animalPower, animalLinear, decorationPower, decorationLinear;
	private float growthDayDiscount;
	private float benchBaseCost;
	private float toiletCost;
	private float floorArrow, binCost, platformCost, autofeederCost, staffDoorCost, oneway, podiumCost;

	private float coralGrowthPower, coralGrowthMultiplier;
	private Dictionary<string, float> skillValue, talentValue;
	private float staffSkillPower;
	private float globalStaffCostMultiplier;
	private float itemBoxCost;
	private float vendingMachineFactor;
	private float plantPower, plantMultiplier, rockPower, rockMultiplier, cavePower, caveMultiplier;
	private float capitalCostMultiplier;
	private float runningCostMultiplier;
	/// <summary>
	/// Capital cost multiplier for each difficulty cost setting from -1 to 2. Any other value makes
	/// SetDifficulty throw KeyNotFoundException.
	/// </summary>
	private static Dictionary <int, float> CapitalCosts = new Dictionary <int, float>{
		{ -1, 0.5f },
		{ 0, 1f },
		{ 1, 1.5f },
		{ 2, 2f },
	};
	
	/// <summary>
	/// Running cost multiplier for the same difficulty settings. It scales item values that are not
	/// marked dontScaleCost, and it scales salaries.
	/// </summary>
	private static Dictionary <int, float> RunningCosts = new Dictionary <int, float>{
		{ -1, 0.66f },
		{ 0, 1f },
		{ 1, 1.7f },
		{ 2, 2.5f },
	};

	/// <summary>
	/// Cached unrounded cost of each spec, filled by RecordCost. The GetCost overloads round this
	/// value when they read it.
	/// </summary>
	private Dictionary<ObjectSpec, float> costBySpec = new Dictionary<ObjectSpec, float>();
		
	public CostData() {
		globalCostFactor = 1;
		
		perTankVolume = 2.5f;
		perMechanical = 1f;
		perSkimming = 2f;
		perNitrate = 3;
		perUV = 4;
		perHeating = 0.6f;
		perChilling = 0.9f;
		perLight = 7;

		chemPowerUp = 1.3f;
		DifferentChemTypeMultiplier = 1.6f;
		reliabilityPower = 0.7f;
		linearChemistryCost = 0.6f;

		// Chemistry cost factor, looked up by the number of map tiles the spec covers. Only 1 to 9
		// tiles have an entry.
		perTileDiscount = new Dictionary<int, float>() {
			{ 1, 1 },
			{ 2, 0.8f },
			{ 3, 0.75f },
			{ 4, 0.7f },
			{ 5, 0.6f },
			{ 6, 0.6f },
			{ 7, 0.57f },
			{ 8, 0.53f },
			{ 9, 0.5f },
		};

		perPumpRange = 4f;
		pumpPower = 1.5f;

		perPointValue = new Dictionary<PointType, float>() {
			{ PointType.Ecology, 1.0f },
			{ PointType.Science, 1.2f },
			{ PointType.Prestige, 24.0f },
		};
		animalPower = 1.075f;
		animalLinear = 0.43f;

		decorationPower = 2.37f;
		decorationLinear = 0.0047f;

		growthDayDiscount = 0.7f;

		benchBaseCost = 10;

		toiletCost = 100;

		floorArrow = 25;
		binCost = 25;
		platformCost = 5;
		autofeederCost = 1000;
		staffDoorCost = 25;
		oneway = 50;
		podiumCost = 250;

		coralGrowthPower = 1.5f;
		coralGrowthMultiplier = 2.5f;

		skillValue = new Dictionary<string, float>() {		
			{ ObjectGameObjectSpec.skill.feeding, 2 },
			{ ObjectGameObjectSpec.skill.fixing, 2 },
			{ ObjectGameObjectSpec.skill.talking, 2 },
			{ ObjectGameObjectSpec.skill.cleaning, 1 },
			{ ObjectGameObjectSpec.skill.giftShop, 1 },
		};
		talentValue = new Dictionary<string, float>() {		
			{ "fitness", 2 },
			{ "precision", 1 },
			{ "empathy", 1 },
			{ "memory", 1.7f },
			{ "charisma", 1 },
		};

		staffSkillPower = 0.75f;
		globalStaffCostMultiplier = 0.029f;

		itemBoxCost = 3;
		vendingMachineFactor = 20;

		plantPower = 1.5f;
		plantMultiplier = 5;
		rockPower = 1.5f;
		rockMultiplier = 3;
		cavePower = 1.5f;
		caveMultiplier = 8;

		capitalCostMultiplier = 1;
		runningCostMultiplier = 1;
	}
	
	/// <summary>
	/// Records the store's specs first and the dynamic specs after them. If a spec appears in both,
	/// the later entry overwrites the earlier one.
	/// </summary>
	public void Init(IEnumerable<ObjectSpec> dynamicSpecs) {
		foreach(var spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values) {
			RecordCost(spec);			
		}
		foreach(var spec in dynamicSpecs) {
			RecordCost(spec);						
		}
	}

	public void RecordCost(ObjectSpec spec) {
		costBySpec[spec] = CalculateCost(spec);
	}

	/// <summary>
	/// The host event can scale the cached cost, for example when an item is placed inside another
	/// object. If the event gives no multiplier, the factor is 1.
	/// </summary>
	public int GetCost(ObjectSpec spec, ObjectData hostObject = null) {
		return Mathf.RoundToInt(costBySpec[spec] * spec.GetWithDefault(EventsSpec.GetCostMultiplierByHost, hostObject, 1f));
	}

	/// <summary>
	/// Looks the spec up by id in the global store and applies no host multiplier.
	/// </summary>
	public int GetCost (string specId) {
		return Mathf.RoundToInt(costBySpec[SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId]]);
	}
	public float GetFractionalCost (ObjectSpec spec) {
		return costBySpec[spec];
	}

	public int GetCost(ObjectData o) {
		return GetCost(o.GetSpec(), o.hosting != null ? o.hosting.hostObject : null);
	}
		
	/// <summary>
	/// Adds each component's cost onto one running total, so a spec with several components pays
	/// for all of them. Any exception is rewrapped with the spec id.
	/// </summary>
	public float CalculateCost(ObjectSpec spec) {
		try {
			var cost = 0f;
			if(spec.id == "Staff Door") {
				cost += staffDoorCost;
			}
			if(spec.id == "oneway") {
				cost += oneway;
			}
			if(spec.id == "podium") {
				cost += podiumCost;
			}
			if(spec.tank != null) {
				// Volume times volume per tile is rounded up before it is priced. For example, 4 ×
				// 1.5 = 6 gives 6 × 2.5 = 15.
				cost += perTankVolume * Mathf.CeilToInt(spec.tank.volume * spec.tank.volumePerTile);
			}

			if(spec.chemistry != null) {
				var chemistryDiscount = 1f;

				if (spec.map != null) {
					// The tile count must be between 1 and 9, otherwise the lookup throws.
					chemistryDiscount = perTileDiscount[spec.map.GetCoords(0).Count];					
				}

				var chemistryCost = 0f;
				var chemistryTypeCount = 0;
				if(spec.chemistry.heating > 0) {
					chemistryCost += perHeating * spec.chemistry.heating;
					chemistryTypeCount ++;
				}
				if(spec.chemistry.chilling > 0) {
					chemistryCost += perChilling * spec.chemistry.chilling;
					chemistryTypeCount ++;
				}
				if(spec.chemistry.mechanical > 0) {
					chemistryCost += perMechanical * spec.chemistry.mechanical;
					chemistryTypeCount ++;
				}
				if(spec.chemistry.skimming > 0) {
					chemistryCost += perSkimming * spec.chemistry.skimming;
					chemistryTypeCount ++;
				}
				if(spec.chemistry.nitrateReacting > 0) {
					chemistryCost += perNitrate * spec.chemistry.nitrateReacting;
					chemistryTypeCount ++;
				}
				if(spec.chemistry.uvSterilising > 0) {
					chemistryCost += perUV * spec.chemistry.uvSterilising;
					chemistryTypeCount ++;
				}
				if(spec.chemistry.light > 0) {
					chemistryCost += perLight * spec.chemistry.light;
					chemistryTypeCount ++;
				}
				// Each extra kind of filtration multiplies the total by 1.6. For example, heating
				// 10 and mechanical 5 give 6 + 5 = 11, then 11 × 1.6 = 17.6, then 17.6^1.3. With
				// no kinds at all the sum is 0, so the result stays 0.
				chemistryCost *= Mathf.Pow(DifferentChemTypeMultiplier, chemistryTypeCount-1);
				cost += Mathf.Pow(chemistryCost, chemPowerUp);

				// The reliability factor, the tile discount and the linear factor multiply
				// everything accumulated so far, including the door and tank costs added above.
				if (spec.chemistry.reliability.IsBetween(0, 100)) {
					cost *= Mathf.Pow(ChemistryData.GetReliabilityFactor(spec.chemistry.reliability), reliabilityPower);					
				}
				cost *= chemistryDiscount;
				cost *= linearChemistryCost;
			}
			if(spec.seat != null) {
				// The price grows with the square of prestige plus one. For example, prestige 1
				// gives 10 × 2² = 40.
				cost += benchBaseCost * Mathf.Pow(1 + spec.seat.prestige, 2);
			}
			if(spec.pump != null) {
				cost += Mathf.Pow(spec.pump.range * perPumpRange, chemPowerUp);
			}

			if(spec.vendingMachine != null) {
				// A vending machine is priced on its item box's item value only, with no capacity
				// term. It therefore needs an itemBox.
				cost += vendingMachineFactor * spec.itemBox.GetItemValue();

			} else if(spec.itemBox != null) {
				cost += itemBoxCost * spec.itemBox.GetItemValue() * spec.itemBox.capacity;

			}

			if(spec.walkInside != null) {
				// For example, prestige 0.5 gives 100 × 1.5 = 150.
				cost += toiletCost * (1 + spec.walkInside.prestige);
			}

			var fullyGrown = spec.Get<AnimalStats>(EventsSpec.GetAnimalStatsFullyGrown);
			var baby = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats);

			// Aquascaping specs read fullyGrown without a null check, so they need fully grown
			// animal stats.
			if(spec.aquascaping != null) {
				if (fullyGrown.isPlant != null) {
					cost += Mathf.Pow(fullyGrown.isPlant.value, plantPower) * plantMultiplier;
				}
				if (fullyGrown.isRock != null) {
					cost += Mathf.Pow(fullyGrown.isRock.value, rockPower) * rockMultiplier;
				}
				if (fullyGrown.isCave != null) {
					cost += Mathf.Pow(fullyGrown.isCave.value, cavePower) * caveMultiplier;
				}
			}

			// growthValue sums the fully grown stats' points, and growthValueFullyGrown sums the
			// baby stats' points, each weighted by perPointValue. A point type with no weight
			// throws.
			float growthValue = 0, growthValueFullyGrown = 0;
			if(fullyGrown != null) {
				var fullGrownPoints = fullyGrown.GetBasicPoints();
				foreach(var pt in fullGrownPoints.Keys) {
					growthValue += perPointValue[pt] * fullGrownPoints[pt];
				}
				var babyPoints = baby.GetBasicPoints();
				foreach(var pt in babyPoints.Keys) {
					growthValueFullyGrown += perPointValue[pt] * babyPoints[pt];
				}
			}

			// For example, 100 Ecology points give 100^1.075 ≈ 141.3, and 141.3 × 0.43 ≈ 60.7.
			// With more than one growth stage, the fully grown and baby values are averaged.
			if(spec.animal != null) {
				growthValue = Mathf.Pow(growthValue, animalPower);				
				growthValueFullyGrown = Mathf.Pow(growthValueFullyGrown, animalPower);

				growthValue *= animalLinear;
				growthValueFullyGrown *= animalLinear;

				if(spec.animal.stages.Count>1) {
					growthValue = (growthValue + growthValueFullyGrown) / 2;
				}	
				cost += growthValue;
			}


			// For a non-animal decoration, growthValue is still the raw weighted point sum. For
			// example, 10 points give 10^2.37 × 0.0047 ≈ 1.1.
			if(spec.aquascaping != null) {
				cost += Mathf.Pow(growthValue, decorationPower) * decorationLinear;
				
				if(fullyGrown.increaseCoralGrowth != null) {
					cost += Mathf.Pow(fullyGrown.increaseCoralGrowth.value, coralGrowthPower) * coralGrowthMultiplier;
				}
			}

			// The item value is divided by capitalCostMultiplier because the return line
			// multiplies it back. A dontScaleCost item therefore ends at itemValue ×
			// globalCostFactor. Otherwise the running multiplier applies: on setting 1, 100 / 1.5
			// × 1.7 × 1.5 = 170.
			if(spec.item != null){
				if (spec.item.dontScaleCost)
					cost += spec.item.itemValue / capitalCostMultiplier;
				else
					cost += spec.item.itemValue / capitalCostMultiplier * runningCostMultiplier;
			}
			// Partition has since become a flexible wall, and so doesn't just cost 5 anymore. This patch adjusts this so that you don't regain the additional spent cost back when refunding a partition.
			if (spec.id == "partition") {
				// The walling cost already includes the capital multiplier, so it is divided here
				// and the return line restores it.
				cost += ModelThread.model.costData.GetCostOfWalling() / capitalCostMultiplier;
			}

			if(spec.sectorMapInfluencer != null) {
				cost += floorArrow;
			}
			if(spec.bin != null){
				cost += binCost;
			}
			if(spec.platform != null){
				cost += platformCost;
			}
			if(spec.autofeeder != null){ 
				// For example, capacityMultiplier 2 gives 2^1.322 ≈ 2.5, so the cost is 2500.
				cost += autofeederCost * Mathf.Pow(spec.autofeeder.capacityMultiplier, 1.322f);
			}

			// A nonzero override replaces everything summed above. modifyCost is then added, and
			// the global and capital factors still apply.
			if(spec.overrideCost != 0){
				cost = spec.overrideCost;
			}

			if (spec.modifyCost != 0) {
				cost += spec.modifyCost;
			}
			

			return cost * globalCostFactor * capitalCostMultiplier;
		} catch (Exception e) {
			throw new Exception("Error calculating cost of " + spec.id, e);
		}
	}

	internal int GetCostOfExpanding() {
		// Rounded after scaling. Setting -1 gives 5 and setting 1 gives 15.
		return Mathf.RoundToInt(10 * capitalCostMultiplier);
	}

	internal int GetCostOfWalling() {
		return Mathf.RoundToInt(5 * capitalCostMultiplier);
	}

	/// <summary>
	/// totalTalent adds each talent level times its weight, rounded per talent. A talent name with
	/// no weight throws. If there are no talents the salary is 0.
	/// </summary>
	internal int CalculateRealSalary(Dictionary<string, int> skills, Dictionary<string, int> talents) {
		var totalTalent = 0;
		foreach(var talentExpert in talents.Keys) {
			totalTalent += Mathf.RoundToInt(talentValue[talentExpert] * talents[talentExpert]);
		}

		var highestSkill = 0f;
		var skillValues = new Dictionary<string, int>();
		var highestOverallSkill = 0;
		// Every weighted skill is summed, with each level taken from StaffDesign.GetSkillLevel.
		// The single highest level is then added once more. For example, a weighted sum of 20 plus
		// a top level of 5 gives 25^0.75 ≈ 11.18. With 10 talent, 11.18 × 10 × 0.029 ≈ 3.2 rounds
		// to 3.
		foreach(var skill in skillValue.Keys) {
			var skillVal = StaffDesign.GetSkillLevel(skill, skills, talents);
			skillValues[skill] = skillVal;
			highestSkill += skillValues[skill] * skillValue[skill];
			highestOverallSkill = Mathf.Max(highestOverallSkill, skillVal);
		}
		highestSkill += highestOverallSkill; // The highest overall skill also is added linearly, so the less multifunctional will be less efficient
		highestSkill = Mathf.Pow(highestSkill, staffSkillPower);


		return Mathf.RoundToInt(highestSkill * totalTalent * globalStaffCostMultiplier * runningCostMultiplier);
	}

	internal int GetSellValue(ObjectData currentObject) {
		// The object's sell factor scales its current cost. If the event gives no factor, the
		// object sells for its full cost.
		return Mathf.RoundToInt(GetCost(currentObject) * currentObject.GetWithDefault<float>(Events.GetSellFactor, 1f));
	}

	internal ResourceData.MoneyType GetMoneyType(ObjectSpec spec) {
		// Returns Building for every spec.
		return ResourceData.MoneyType.Building;
	}
	
	/// <summary>
	/// preset.costs must be between -1 and 2. Call this before Init if cached costs should reflect
	/// the setting.
	/// </summary>
	public void SetDifficulty(DifficultyPreset preset) {
		capitalCostMultiplier = CapitalCosts[preset.costs];
		runningCostMultiplier = RunningCosts[preset.costs];
	}
}
