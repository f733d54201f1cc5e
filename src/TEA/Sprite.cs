/*
 * A plain data holder with public fields for a game object: 3D position and rotation, textures and
 * models with their path strings, stat values each paired with bonus and portion variants,
 * animation counters and timers, and 2D and 3D collision shapes. It has no methods, so other code
 * reads and writes the fields directly, and Cursor derives from it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TEA
{
    public class Sprite
    {
        public Vector3 pos;
        public Vector3 rot;
        public float aspect_ratio;
        public Vector3 battle_pos;
        public string animation_path_walk;
        public string animation_handle;
        public string last_direction;
        public Texture2D animation_tex_walk;
        public Texture2D temp_tex_walk;
        public Model model;
        public string model_path;
        public Model battle_model;
        public string battle_model_path;
        public Texture2D sprite_sheet;
        public Texture2D battle_sheet;
        public Texture2D current_tex;
        public Rectangle source;
        public int party_slot;
        public string name;
        public int hp;
        public int max_hp;
        public int bonusHp;
        public float portionHp;
        public int mp;
        public int max_mp;
        public int bonusMp;
        public float portionMp;
        public int sp;
        public int max_sp;
        public int base_attack;
        public int bonusAttack;
        public float portionAttack;
        public int base_defense;
        public int bonusDefense;
        public float portionDefense;
        public int s_attack;
        public int bonusSattack;
        public float portionSattack;
        public int s_defense;
        public int bonusSdefense;
        public float portionSdefense;
        /// <summary>
        /// Each instance gets its own four-element array, initially all zero.
        /// </summary>
        public int[] frames = new int[4];
        public int animation_row;
        public int animation_frame;
        public int timer;
        public int attack_timer;
        public int combo_timer;
        public int damage_header;
        public string bad_status;
        public Rectangle collision;
        public bool collide;
        public int collide_delay;
        /// <summary>
        /// The 3D counterpart of the Rectangle collision field above.
        /// </summary>
        public BoundingBox box_collision;
        public Matrix matrix;
        public bool is_hidden;
        /// <summary>
        /// Static, so one value is shared by every Sprite and every subclass instance.
        /// </summary>
        public static float gameRot;
        public string movements;
        public int max_movement_cycle;
        public int movement_speed;
        public int bonusMove;
        public float portionMove;
        public float movement_speedF;
        public int movement_interval;
        public int movement_slot;
    }
}
