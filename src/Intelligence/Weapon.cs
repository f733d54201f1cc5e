/*
 * Holds one weapon's stats and owns the bullets and explosion particles it has spawned. Stats come
 * either from fixed defaults or from the tab-separated line of Data/Database/Weapons.txt whose
 * first field is the weapon name. Fire adds bullets according to fireType and restarts the reload
 * countdown, and Explode adds ten particles. Update ages both lists and drops finished entries.
 * Draw renders them with the shared bulletTex and explosionTex, which must be assigned before Fire
 * or Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Globalization;
using System.IO;
using TEA;

namespace Intelligence
{
    public class Weapon
    {
        public string name;
        public string[] lines;

        public Texture2D bulletTex;
        public string bulletTexPath;
        public Texture2D explosionTex;
        public string explosionTexPath;
        public Texture2D iconTex;
        public string iconTexPath;

        public float speed;
        public int attack;
        public int energy;

        public int ammo;
        public int maxAmmo;
        public int maxLife;
        public int reloadRate;
        public int reloadTimer;
        public bool piercing;
        public bool blocking;
        public string fireSound;
        public int fireType;
        public int numShots;

        public List<Bullet> bullets = new List<Bullet>();
        public List<Explosion> explosions = new List<Explosion>();

        /// <summary>
        /// These defaults leave ammo, maxAmmo and fireType at 0, so Fire shoots one straight
        /// bullet.
        /// </summary>
        public Weapon()
        {
            name = "Spark";

            bulletTexPath = "Spark";
            attack = 1;
            energy = 10;

            maxLife = 1000;
            speed = 10;
            reloadRate = 300;
            reloadTimer = reloadRate;
            fireSound = "Laser";
        }

        public Weapon(string weaponName)
        {
            //reads from list of all weapons until the named one is found.
            StreamReader sr;
            sr = new StreamReader("Data/Database/Weapons.txt");

            string currentLine = sr.ReadLine();
            string[] parts = currentLine.Split('\t');

            // The name must be the first field of some line, because the loop stops only on a
            // match.
            while (parts[0] != weaponName)
            {
                currentLine = sr.ReadLine();
                parts = currentLine.Split('\t');
            }

            sr.Close();

            //Field by field read of the weapon line.
            name = parts[0];
            // Expected fields: 0 name, 1 text lines split on '#', 2 bullet texture path, 3 attack,
            // 4 fireType, 5 energy, 6 maxAmmo, 7 maxLife, 8 speed, 9 reloadRate, 10 piercing, 11
            // blocking, 12 fireSound. A line with fewer than 13 fields throws
            // IndexOutOfRangeException.
            lines = parts[1].Split('#');
            bulletTexPath = parts[2];
            iconTexPath = bulletTexPath;

            attack = int.Parse(parts[3], CultureInfo.InvariantCulture);

            fireType = int.Parse(parts[4], CultureInfo.InvariantCulture);

            // fireType 0 gives 1 shot and 1 gives 3. Any other value leaves numShots at 0.
            if (fireType == 0)
            {
                numShots = 1;
            }

            if (fireType == 1)
            {
                numShots = 3;
            }

            energy = int.Parse(parts[5], CultureInfo.InvariantCulture);

            maxAmmo = int.Parse(parts[6], CultureInfo.InvariantCulture);
            ammo = maxAmmo;

            maxLife = int.Parse(parts[7], CultureInfo.InvariantCulture);

            // InvariantCulture makes parsing independent of the machine locale, so a speed written
            // as 1.5 reads as 1.5 everywhere.
            speed = float.Parse(parts[8], CultureInfo.InvariantCulture);

            reloadRate = int.Parse(parts[9], CultureInfo.InvariantCulture);
            reloadTimer = reloadRate;

            // bool.Parse accepts True or False in any letter case and throws on anything else.
            piercing = bool.Parse(parts[10]);
            blocking = bool.Parse(parts[11]);
            fireSound = parts[12];
        }

        public void Update(GameTime gametime)
        {
            reloadTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (reloadTimer <= 0) { reloadTimer = 0; }

            // Updating and removing are separate passes, because removing from a list inside a
            // foreach over it throws InvalidOperationException.
            foreach (Bullet bullet in bullets)
            {
                bullet.Update(gametime);
            }

            for (int i = 0; i < bullets.Count; i++)
            {
                if (bullets[i].isDone == true)
                {
                    // The post-decrement makes the loop re-check index i, which now holds the
                    // element that shifted down.
                    bullets.RemoveAt(i--);
                }
            }

            foreach (Explosion explosion in explosions)
            {
                explosion.Update(gametime);
            }

            for (int i = 0; i < explosions.Count; i++)
            {
                if (explosions[i].isDone)
                {
                    explosions.RemoveAt(i--);
                }
            }
        }

        public void Fire(Vector2 sourcePos, int weaponDirection, Sound sound)
        {
            if (fireType == 0)
            {
                // Direction 0 spawns on the right side like 1, but with zero horizontal speed.
                // Values other than -1, 0 and 1 spawn nothing, yet the reload timer and sound
                // below still fire.
                if (weaponDirection == 1 || weaponDirection == 0)
                {
                    bullets.Add(new Bullet(sourcePos + new Vector2(28, -24 - bulletTex.Height / 2), new Vector2(weaponDirection * speed, 0), maxLife, attack, weaponDirection));
                }

                if (weaponDirection == -1)
                {
                    // The spawn point is 28 px to the side and 24 px up, minus half the texture
                    // height using integer division. With speed 10, direction -1 and an 8 px
                    // texture, the bullet starts at sourcePos + (-28, -28) moving (-10, 0).
                    bullets.Add(new Bullet(sourcePos + new Vector2(-28, -24 - bulletTex.Height / 2), new Vector2(weaponDirection * speed, 0), maxLife, attack, weaponDirection));
                }
            }

            if (fireType == 1)
            {
                if (weaponDirection == 1 || weaponDirection == 0)
                {
                    // Three bullets share one spawn point and horizontal speed and fan out with
                    // vertical speeds -1.5, 0 and 1.5.
                    bullets.Add(new Bullet(sourcePos + new Vector2(28, -24 - bulletTex.Height / 2), new Vector2(weaponDirection * speed, -1.5f), maxLife, attack, weaponDirection));
                    bullets.Add(new Bullet(sourcePos + new Vector2(28, -24 - bulletTex.Height / 2), new Vector2(weaponDirection * speed, 0), maxLife, attack, weaponDirection));
                    bullets.Add(new Bullet(sourcePos + new Vector2(28, -24 - bulletTex.Height / 2), new Vector2(weaponDirection * speed, 1.5f), maxLife, attack, weaponDirection));
                }

                if (weaponDirection == -1)
                {
                    bullets.Add(new Bullet(sourcePos + new Vector2(-28, -24 - bulletTex.Height / 2), new Vector2(weaponDirection * speed, -1.5f), maxLife, attack, weaponDirection));
                    bullets.Add(new Bullet(sourcePos + new Vector2(-28, -24 - bulletTex.Height / 2), new Vector2(weaponDirection * speed, 0), maxLife, attack, weaponDirection));
                    bullets.Add(new Bullet(sourcePos + new Vector2(-28, -24 - bulletTex.Height / 2), new Vector2(weaponDirection * speed, 1.5f), maxLife, attack, weaponDirection));
                }
            }

            reloadTimer = reloadRate;

            sound.PlaySfx(fireSound);
        }

        public void Explode(Bullet bullet, Random rand)
        {
            // Each particle gets a velocity from -5 to under 5 px per update on both axes and a
            // lifetime from 0 to 699 ms. A lifetime of 0 ends on the first update.
            for (int i = 0; i < 10; i++)
            {
                explosions.Add(new Explosion(bullet.pos, new Vector2((float)(rand.NextDouble() * 10) - 5, (float)(rand.NextDouble() * 10) - 5), rand.Next(700)));
            }
        }

        public void Explode(Vector2 position, Random rand)
        {
            for (int i = 0; i < 10; i++)
            {
                // The same burst, started 32 px above the given position.
                explosions.Add(new Explosion(position - new Vector2(0, 32), new Vector2((float)(rand.NextDouble() * 10) - 5, (float)(rand.NextDouble() * 10) - 5), rand.Next(700)));
            }
        }

        /// <summary>
        /// Tints bullets and particles with color. The overload below draws them untinted.
        /// </summary>
        public void Draw(SpriteBatch batch, Camera camera, Color color)
        {
            foreach (Bullet bullet in bullets)
            {
                bullet.Draw(batch, camera, bulletTex, color);
            }

            foreach (Explosion explosion in explosions)
            {
                explosion.Draw(batch, camera, explosionTex, color);
            }
        }

        public void Draw(SpriteBatch batch, Camera camera)
        {
            foreach (Bullet bullet in bullets)
            {
                bullet.Draw(batch, camera, bulletTex);
            }

            foreach (Explosion explosion in explosions)
            {
                explosion.Draw(batch, camera, explosionTex);
            }
        }
    }
}
