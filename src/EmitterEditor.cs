/*
 * Copies the selected gravity well's emitter settings into the editor fields and back. Refresh
 * fills the controls from the unit and finishes by setting which shape fields are editable. Apply
 * parses each field and replaces any text that fails to parse with a fixed default. The plasma
 * probability is shown as a percent but stored as a fraction, so Apply divides by 100 and Refresh
 * multiplies back.
 */
using UnityEngine;
using UnityEngine.UI;


public class EmitterEditor : MonoBehaviour {
	    public UnitCommonSettingsPanel unitCommonSettingsPanel;
    		public Dropdown particleType;
    		public InputField productionInterval;
    		public InputField maxParticles;
    		public InputField maxTime;
    		public InputField maxDistance;
    		public InputField maxParticleSpeed;
		public InputField particleHealth;
    		public InputField targetProbability;
    		public InputField shipTargetProbability;
    		public InputField emitterTargetProbability;
    		public InputField recallRange;
        public Toggle destroyAtEdge;   
        public Toggle flip;
       public InputField createPlasmaProbability;

       public InputField stunnerWaveCount;
	public InputField stunnerWaveInitialDelay;
	public InputField stunnerWaveDelay;


       public Dropdown particleShape;
       public InputField bondDistance;
       public InputField bondStiffness;
       public InputField minChainLength;
       public InputField maxChainLength;
       public InputField shapeSize;


    void OnEnable() {
			if (particleType!=null) { particleType.Hide(); } // due to Unity bug
			if (particleShape!=null) { particleShape.Hide(); } // due to Unity bug
			Refresh();   // shown when an emitter is selected: its values
		}

	public void Apply() {
        unitCommonSettingsPanel.Apply();
        GravityWell gravityWell = GameSpace.instance.gameControls.selectedUnit as GravityWell;
        // Dropdown indexes 0, 1 and 2 map to FREE, TRIANGLE and SQUARE; any other index leaves the
        // particle type unchanged.
        if (particleType.value == 0) {
            gravityWell.particleType = Particle.ParticleType.FREE;
        } else if (particleType.value == 1) {
            gravityWell.particleType = Particle.ParticleType.TRIANGLE;
        } else if (particleType.value == 2) {
            gravityWell.particleType = Particle.ParticleType.SQUARE;
        }

        int iv;
        // Unparsable text falls back to a default instead of 0: an empty interval field stores 5
        // and an empty max-particles field stores 500.
        if (!int.TryParse(productionInterval.text, out iv)) {
            iv = 5;
        }
        gravityWell.productionInterval = iv;

        if (!int.TryParse(maxParticles.text, out iv)) {
            iv = 500;
        }
        gravityWell.MAX_PARTICLE_COUNT = iv;

        // Time and distance limits default to 0 when the text does not parse.
        if (!int.TryParse(maxTime.text, out iv)) {
            iv = 0;
        }
        gravityWell.terminationTime = iv;

        if (!int.TryParse(maxDistance.text, out iv)) {
            iv = 0;
        }
        gravityWell.terminationDistance = iv;

        float fv;
        if (!float.TryParse(maxParticleSpeed.text, out fv)) {
            // Speed and health are floats with defaults of 0.75 and 1.
            fv = 0.75f;
        }
        gravityWell.maxParticleSpeed = fv;


        if (!float.TryParse(particleHealth.text, out fv)) {
            fv = 1f;
        }
        gravityWell.particleHealth = fv;


        // The three probabilities and the recall range are parsed as integers, so text such as
        // "12.5" fails to parse and stores 0.
        if (!int.TryParse(targetProbability.text, out iv)) {
            iv = 0;
        }
        gravityWell.targetProbability = iv;

        if (!int.TryParse(emitterTargetProbability.text, out iv)) {
            iv = 0;
        }
        gravityWell.emitterTargetProbability = iv;

        if (!int.TryParse(shipTargetProbability.text, out iv)) {
            iv = 0;
        }
        gravityWell.shipTargetProbability = iv;

        if (!int.TryParse(recallRange.text, out iv)) {
            iv = 0;
        }
        gravityWell.recallRange = iv;

        // Stunner wave count and delays also fall back to 0.
        if (!int.TryParse(stunnerWaveCount.text, out iv)) {
            iv = 0;
        }
        gravityWell.stunnerWaveCount = iv;

        if (!int.TryParse(stunnerWaveInitialDelay.text, out iv)) {
            iv = 0;
        }
        gravityWell.stunnerWaveInitialDelay = iv;

        if (!int.TryParse(stunnerWaveDelay.text, out iv)) {
            iv = 0;
        }
        gravityWell.stunnerWaveDelay = iv;

        gravityWell.destroyAtEdge = destroyAtEdge.isOn;
        gravityWell.latheFlips = flip.isOn;
        if (!float.TryParse(createPlasmaProbability.text, out fv)) {
            fv = 0;
        }
        // Entered as a percent: 25 becomes 0.25.
        gravityWell.createPlasmaProbability = fv/100.0f;

        // The dropdown index is used as the pattern's numeric value, so the option order must
        // match the enum values.
        gravityWell.enemyPattern = (GravityWell.ENEMYPATTERN)(int)System.Enum.ToObject(typeof(GravityWell.ENEMYPATTERN), particleShape.value);

        // Shape defaults: bond distance 4, stiffness 1, chain length 5 to 40, shape size 1.
        if (!float.TryParse(bondDistance.text, out fv)) {
            fv = 4;
        }
        gravityWell.BOND_DISTANCE = fv;

        if (!float.TryParse(bondStiffness.text, out fv)) {
            fv = 1;
        }
        gravityWell.BOND_STIFFNESS = fv;

        if (!int.TryParse(minChainLength.text, out iv)) {
            iv = 5;
        }
        gravityWell.minChainLength = iv;

        if (!int.TryParse(maxChainLength.text, out iv)) {
            iv = 40;
        }
        gravityWell.maxChainLength = iv;

        if (!float.TryParse(shapeSize.text, out fv)) {
            fv = 1f;
        }
        gravityWell.SHAPE_SIZE = fv;

    }

    /// <summary>
    /// Reverse of Apply; an unlisted particle type leaves the type dropdown as it was.
    /// </summary>
    public void Refresh() {
        GravityWell gravityWell = GameSpace.instance.gameControls.selectedUnit as GravityWell;
        if (gravityWell.particleType == Particle.ParticleType.FREE) {
            particleType.value = 0;
        } else if (gravityWell.particleType == Particle.ParticleType.TRIANGLE) {
            particleType.value = 1;
        } else if (gravityWell.particleType == Particle.ParticleType.SQUARE) {
          particleType.value = 2;
        }

        productionInterval.text = gravityWell.productionInterval.ToString();
        maxParticles.text = gravityWell.MAX_PARTICLE_COUNT.ToString();

        maxDistance.text = gravityWell.terminationDistance.ToString();
        maxTime.text = gravityWell.terminationTime.ToString();
        maxParticleSpeed.text = gravityWell.maxParticleSpeed.ToString();
        particleHealth.text = gravityWell.particleHealth.ToString();
        targetProbability.text = gravityWell.targetProbability.ToString();
        emitterTargetProbability.text = gravityWell.emitterTargetProbability.ToString();
        shipTargetProbability.text = gravityWell.shipTargetProbability.ToString();
        stunnerWaveCount.text = gravityWell.stunnerWaveCount.ToString();
	stunnerWaveInitialDelay.text = gravityWell.stunnerWaveInitialDelay.ToString();
	stunnerWaveDelay.text = gravityWell.stunnerWaveDelay.ToString();
        recallRange.text = gravityWell.recallRange.ToString();
        destroyAtEdge.isOn = gravityWell.destroyAtEdge;
        flip.isOn = gravityWell.latheFlips;

        // The stored fraction is shown as a percent, so 0.25 displays as 25.
        createPlasmaProbability.text = (gravityWell.createPlasmaProbability*100.0f).ToString();

        particleShape.value = (int)gravityWell.enemyPattern;
        bondDistance.text = gravityWell.BOND_DISTANCE.ToString();
        bondStiffness.text = gravityWell.BOND_STIFFNESS.ToString();
        minChainLength.text = gravityWell.minChainLength.ToString();
        maxChainLength.text = gravityWell.maxChainLength.ToString();
        shapeSize.text = gravityWell.SHAPE_SIZE.ToString();

        // Updates which shape fields are editable so they match the loaded pattern.
        ShapeSelected(particleShape.value);
    }

    /// <summary>
    /// The argument is not used; the dropdown's current value decides. Value 0 disables all five
    /// shape fields, 1, 2 and 5 enable the bond and chain fields only, 3 and 4 enable all five, and
    /// other values leave every field as it was.
    /// </summary>
    public void ShapeSelected(int val) {
        if (particleShape.value == 0) { // None
            bondDistance.interactable = false;
            bondStiffness.interactable = false;
            minChainLength.interactable = false;
            maxChainLength.interactable = false;
            shapeSize.interactable = false;

        } else if (particleShape.value == 1) // line
        {
            bondDistance.interactable = true;
            bondStiffness.interactable = true;
            minChainLength.interactable = true;
            maxChainLength.interactable = true;
            shapeSize.interactable = false;
        } else if (particleShape.value == 2) // circle
        {
            bondDistance.interactable = true;
            bondStiffness.interactable = true;
            minChainLength.interactable = true;
            maxChainLength.interactable = true;
            shapeSize.interactable = false;
        } else if (particleShape.value == 3){ // ILLUSION
            bondDistance.interactable = true;
            bondStiffness.interactable = true;
            minChainLength.interactable = true;
            maxChainLength.interactable = true;
            shapeSize.interactable = true;
        } else if (particleShape.value == 4) { // GERM
            bondDistance.interactable = true;
            bondStiffness.interactable = true;
            minChainLength.interactable = true;
            maxChainLength.interactable = true;
            shapeSize.interactable = true;
        } else if (particleShape.value == 5) { // MINE
            bondDistance.interactable = true;
            bondStiffness.interactable = true;
            minChainLength.interactable = true;
            maxChainLength.interactable = true;
            shapeSize.interactable = false;

        }

    }


}
