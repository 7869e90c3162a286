// Stand-in for the drawn parts of the game's player prefab: body sprite, skin, hand, the gun's look, muzzle and bullet, the skins' particles.
using UnityEngine;

public static partial class GameWorld
{
    // The body, the skin holder and the hand; on the gun its coloured parts, the muzzle and the bullet it fires.
    private static void AddPrefabParts(GameObject root, GameObject gun)
    {
        SpriteRenderer body = new GameObject("Body").AddComponent<SpriteRenderer>();
        body.transform.SetParent(root.transform, false);
        body.sprite = Placeholder("Circle", 100, 100);
        body.color = SkinColors[0];
        root.GetComponent<HealthHandler>().hpSprite = body;
        Part("PlayerSkin", body.transform, Vector3.zero).AddComponent<PlayerSkinHandler>().transform.localScale = Vector3.one * 0.9f;

        // The hand sits along the holder's forward axis, its own forward pointing the way the gun aims.
        GameObject holder = Part("HoldingObject", root.transform, Vector3.zero);
        holder.AddComponent<HoldingObject>();
        Part("HandPos", holder.transform, new Vector3(0f, 0f, 0.72f)).AddComponent<HandPos>();

        // The gun points along its up axis: a barrel in the player's colour, a grip in the background colour, a sight line in the effect colour.
        SpriteRenderer barrel = Part("Barrel", gun.transform, new Vector3(0f, 0.3f, 0f)).AddComponent<SpriteRenderer>();
        barrel.sprite = Placeholder("Barrel", 20, 60);
        barrel.sortingOrder = 6;
        barrel.gameObject.AddComponent<SetTeamColor>();
        GameObject grip = Part("Grip", gun.transform, new Vector3(-0.1f, 0f, 0f));
        grip.AddComponent<MeshFilter>();
        grip.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        grip.GetComponent<MeshRenderer>().sortingOrder = 5;
        grip.AddComponent<SetTeamColor>().colorType = SetTeamColor.ColorType.Background;
        GameObject muzzle = Part("ShootPosition", gun.transform, new Vector3(0f, 0.65f, 0f));
        muzzle.AddComponent<ShootPos>();
        LineRenderer sight = Part("Sight", muzzle.transform, Vector3.zero).AddComponent<LineRenderer>();
        sight.sortingOrder = 7;
        sight.gameObject.AddComponent<SetTeamColor>().colorType = SetTeamColor.ColorType.Effect;

        // The bullet asset: a trail fading out behind it.
        var bullet = new GameObject("Bullet");
        TrailRenderer trail = Part("Trail", bullet.transform, Vector3.zero).AddComponent<TrailRenderer>();
        trail.time = 0.12f;
        trail.widthMultiplier = 0.2f;
        trail.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        trail.numCapVertices = 3;
        trail.minVertexDistance = 0.05f;
        trail.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        var g = new Gradient();
        g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        trail.colorGradient = g;
        StandIn.MakeAsset(bullet);
        gun.GetComponent<Gun>().projectiles = new[] { new ProjectilesToSpawn { objectToSpawn = bullet } };

        // Each skin's object carries the particles that fill a player's body.
        foreach (PlayerSkin skin in PlayerSkinBank.instance.skins)
        {
            if (skin.GetComponentInChildren<ParticleSystem>(true) != null) continue;
            GameObject p = Part("Particles", skin.transform, Vector3.zero);
            ParticleSystem.MainModule m = p.AddComponent<ParticleSystem>().main;
            m.startColor = skin.particleEffect;
            m.maxParticles = 40;
            m.startLifetime = 1.5f;
            p.AddComponent<ParticleSystemRenderer>();
        }
    }

    private static GameObject Part(string name, Transform parent, Vector3 pos)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = pos;
        return go;
    }

    // A blank sprite of w x h pixels at 100 pixels a unit, pivot in the middle.
    private static Sprite Placeholder(string name, int w, int h)
    {
        Sprite s = Sprite.Create(new Texture2D(w, h), new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 100f);
        s.name = name;
        return s;
    }
}
