/*
 * On Start, finds the hex cell under its position and registers with the animals ambient feature,
 * and it unregisters on destroy. TryPlay rolls playChance, and on success PlaySFX spawns a
 * one-shot 3D source with a random clip and pitch.
 */
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Audio
{
    public class AmbientAnimal : MonoBehaviour
    {
        [SerializeField]
        float volume = 1f;
        [SerializeField]
        Vector2 pitchRange = new Vector2(0.7f, 1f);
        [SerializeField]
        float maxDistance = 200f;
        [SerializeField]
        float playChance = 0.04f;
        [SerializeField]
        AmbientFeatureAnimals.AnimalType animalType;
        public HexCell Hexcell { get; set; }
        public AmbientFeatureAnimals.AnimalType AnimalType
        {
            get { return animalType; }
        }

        [SerializeField]
        AudioClip[] audioClips;
        public bool IsActive { get; set; }
        public Vector3 GetWorldPosition { get; private set; }

        void Start()
        {
            if (Game.currentGame != null)
            {
                // Registration needs both a running game and a cell at this position. If either is
                // missing, Hexcell stays null and OnDestroy skips removal, so add and remove stay
                // paired.
                Hexcell = Game.currentGame.hexGrid.GetCell(transform.position);
                if(Hexcell != null)
                {
                    // Stores the cell's world position, while the sound itself spawns at
                    // transform.position.
                    GetWorldPosition = Hexcell.WorldPosition;
                    (AmbientAudioSystem.Instance.GetAmbientFeatureByType(AmbientFeature.FeatureType.Animals) as AmbientFeatureAnimals).AddAnimal(this);
                }
            }
        }

        void OnDestroy()
        {
            if(Hexcell != null)
            {
                (AmbientAudioSystem.Instance.GetAmbientFeatureByType(AmbientFeature.FeatureType.Animals) as AmbientFeatureAnimals).RemoveAnimal(this);
            }
        }

        public bool TryPlay(float volumeMul)
        {
            // Random.value includes both 0 and 1, so playChance 0.04 plays on about 4 percent of
            // calls and 1 plays always.
            if(Random.value <= playChance)
            {
                PlaySFX(volumeMul);
                return true;
            }
            return false;
        }

        public void PlaySFX(float volumeMul)
        {
            // Integer Random.Range excludes its upper bound, so every index is valid, but
            // audioClips must not be empty.
            AudioClip audioClip = audioClips[Random.Range(0, audioClips.Length)];
            float pitch = Random.Range(pitchRange.x, pitchRange.y);
            AudioSource source = AudioSystem.Spawn3DSourceOneShot(transform.position, audioClip, volume * volumeMul, 
                AudioChannel.AmbientIndoorOneShot, pitch, true);
            source.maxDistance = maxDistance;
        }
    }
}
