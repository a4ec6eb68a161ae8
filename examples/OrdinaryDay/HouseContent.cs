// The House scene's content, as its scene file would set it up: dialogs, quests, quest objects and zones.
// Interior objects stand 2 units around the bed spawn at eye height, 45 degrees apart; the neighbours'
// doors and the house's front door 2 units around the exterior spawn; the basement door and the ritual
// circle 2 units ahead of their spawns. A player standing on a spawn reaches each one by turning to it.
using System.Linq;
using UnityEngine;
using ZendeVik;
using static QuestObjectType;
using static Scenes;

public static class HouseContent
{
    static AudioClip voice;

    public static void Build(GameManager manager, PlayerControlModule player)
    {
        voice = Clip("Mumble", 0.08f);
        Vector3 home = manager.playerBedSpawn.position, street = manager.playerExteriorSpawn.position;
        Vector3 hall = manager.playerBasementHallwaySpawn.position, cellar = manager.playerBasementSpawn.position;

        // Dialogs: two visits and a kill dialog for each neighbour.
        manager.jimmyDialog = new[] {
            Talk("Jimmy", "Morning, neighbour!<d:0.1> Fine day for it.", "<p:0.8>Tell {RandomAlive} I said hi."),
            Talk("Jimmy", "<d:0.12>Have you seen {LastKilled}?<rd> Nobody has.", "Lock your door tonight.") };
        manager.jimmyKillDialog = Talk("Jimmy", "Is that... a bat?", "<p:2><d:0.2>No, wait-");
        manager.maryDialog = new[] {
            Talk("Mary", "Did you hear that noise last night?", "Oh, and {RandomAlive} wants the ladder back.", "Never mind.<d:0.3>..."),
            Talk("Mary", "They say {LastKilled} just left.<d:0.15> Without the car.", "<p:0.6>Gone so far: {AllKilled}.") };
        // Mary's first visit goes 0 -> 2 -> 1, where it ends.
        manager.maryDialog[0].dialog[0].nextNodeIndex = 2;
        manager.maryDialog[0].dialog[2].nextNodeIndex = 1;
        manager.maryDialog[0].dialog[1].terminatesDialog = true;
        manager.maryDialog[0].dialog[2].terminatesDialog = false;
        manager.maryKillDialog = Talk("Mary", "You look pale, dear.", "<p:1.6>Put that down!");
        manager.dotDialog = new[] {
            Talk("Dot", "Cookies are in the oven, come back later!"),
            Talk("Dot", "<p:1.3>{LastKilled} never picked up the cookies.", "<d:0.2>Strange.<rd> Very strange.") };
        manager.dotKillDialog = Talk("Dot", "Oh! You frightened me.", "<p:2.2>Help!");
        manager.johnDialog = new[] {
            Talk("John", "Hey. <d:0.1>Mowing the lawn again today."),
            Talk("John", "Police came by about {LastKilled}.", "<p:0.7>You wouldn't know anything, would you?") };
        manager.johnKillDialog = Talk("John", "Don't you dare.", "<p:0.5><d:0.25>Please...");

        // Interior.
        Item<QuestObject>(Bed, home, 90);
        var fridge = Item<FridgeQuestObject>(Fridge, home, 270);
        var meat = Item<QuestObject>(Meat, home, 225);
        meat.disableOnInteract = true;
        fridge.anim = fridge.gameObject.AddComponent<Animator>();
        fridge.meatObject = meat.gameObject;
        Set(fridge, "_source", Source(fridge, Clip("FridgeOpen", 0.5f)));
        var cooker = Item<Cooker>(QuestObjectType.Cooker, home, 180);
        Set(cooker, "_source", Source(cooker));
        Set(cooker, "cookerSound", Clip("Sizzle", 3f));
        var pan = Put<Transform>("Pan", cooker.transform, 0, 0.5f, 0).gameObject;
        pan.SetActive(false);
        Set(cooker, "_pan", pan);
        Item<QuestObject>(Table, home, 135);
        // The bedroom door turns on its hinge; its panel reaches 1 unit to the hinge's right. Its own Awake
        // keeps it out of the quest objects: it opens once and closes when any quest completes.
        var door = Put<Door>("BedroomDoor", null, home.x + 1f, home.y + 1f, home.z + 1.5f);
        var panel = door.gameObject.AddComponent<BoxCollider>();
        panel.center = new Vector3(0.5f, 0, 0);
        panel.size = new Vector3(1, 2, 0.1f);
        Set(door, "_source", Source(door, Clip("DoorCreak", 0.8f)));

        var poi = Item<POI>(None, home, 315);
        Set(poi, "_dialog", Talk("You", "A photo of the street.<d:0.08> Everyone is smiling."));
        Set(poi, "_dialogStage3", Talk("You", "<p:0.8>Some faces are scratched out."));
        Set(poi, "_dialogStage4", Talk("You", "<d:0.2>Only my face is left."));

        // The street: the house's front door, four neighbours' doors and a talking sign (DialogTester).
        Item<QuestObject>(Exterior_HomeDoor, street, 180);
        var houses = new[] { (Dot, 0), (Mary, 90), (John, 135), (Jimmy, 270) }.Select(n => NeighbourDoor(n.Item1, street, n.Item2)).ToArray();
        // The sign's face stands 4 units out, above eye height, facing the spawn, so the dialog's pull
        // leaves the player on the spawn; its board is within reach.
        var tester = Put<DialogTester>("TalkingSign", null, street.x - 2.83f, street.y + 1.6f, street.z + 2.83f);
        tester.transform.rotation = Quaternion.Euler(0, 135, 0);
        tester.dialog = Talk("Sign", "Testing,<d:0.2> slowly,<rd> and <p:2>high.", "Skipped.", "Back to normal.");
        tester.dialog.dialog[0].nextNodeIndex = 2;
        Put<BoxCollider>("SignBoard", tester.transform, 0, -0.6f, 2).size = Vector3.one * 0.8f;

        // Basement.
        Item<QuestObject>(Basement, hall, 0);
        var circle = Item<RitualCircle>(QuestObjectType.RitualCircle, cellar, 0);
        var entity = Put<Transform>("Entity", circle.transform, 0, -2.5f, 0.5f);
        Set(circle, "_entity", entity);
        Set(circle, "_playerPosition", Put<Transform>("RitualStand", null, cellar.x, cellar.y, cellar.z));
        var pool = Put<MeshRenderer>("BloodPool", circle.transform, 0, -0.9f, 0);
        pool.transform.localScale = Vector3.zero;
        Set(circle, "_bloodPool", pool);
        Set(circle, "_bloodParticles", Put<ParticleSystem>("BloodParticles", circle.transform, 0, 0, 0));
        Set(circle, "_source", Source(circle, null, true));
        Set(circle, "_whispering", Source(circle, Clip("Whispers", 6f), true));
        Set(circle, "_rumbleAudio", Clip("Rumble", 5f));
        Set(circle, "_demonicScream", Clip("Scream", 2f));
        Set(circle, "_goreParts", new[] { "Bones", "Entrails" }.Select(n => Put<Transform>(n, circle.transform, 0, -0.9f, 1).gameObject).ToArray());
        var leg = Put<Transform>("LegOnAltar", circle.transform, 0, 0.5f, 0).gameObject;
        leg.SetActive(false);
        Set(circle, "_legPart", leg);

        // Zones: lights in the front hall, street music and shadows, the hallway's global shadows, basement reverb.
        var lights = Area<LightZone>("HallLights", home + new Vector3(0, 1, 3), new Vector3(2, 2, 2));
        var hum = Clip("LampHum", 2f);
        Set(lights, "_lights", new[] { "HallLamp1", "HallLamp2" }.Select(n => Source(Put<Transform>(n, null, home.x, home.y + 2.5f, home.z + 3), hum, true).gameObject).ToArray());
        var music = Area<MusicZone>("StreetMusic", street + Vector3.up, new Vector3(12, 4, 12));
        for (int i = 1; i <= 4; i++) Set(music, "musicStage" + i, Clip("Street" + i, 90f));
        Set(Area<ReverbZone>("BasementReverb", cellar + Vector3.up, new Vector3(4, 4, 6)), "preset", AudioReverbPreset.Cave);
        Set(Area<ShadowZone>("HallwayShadows", hall + Vector3.up, new Vector3(3, 4, 4)), "_shadowRemapValue_LinearColour", 0.2f);
        var shadows = Area<ShadowZone>("StreetShadows", street + Vector3.up, new Vector3(12, 4, 12));
        Set(shadows, "_setGlobalShadowRemap", false);
        Set(shadows, "_shadowRemapValue_LinearColour", 0.1f);
        Set(shadows, "renderers", houses);

        // Quests, in the order the day goes. A neighbour counts as visited when the knock starts, so no
        // quest ends on a visit: its transition would come before the dialog that turns the player back.
        var quests = new[] {
            Q("Wake Up", Obj("Make the bed", Bed), Obj("Check the fridge", Fridge)),
            Q("Breakfast", Obj("Cook the meat", Fridge, Meat, QuestObjectType.Cooker), Obj("Eat at the table", Table)),
            Q("Neighbours", Obj("Greet the neighbours", Jimmy, Mary, Dot, John), Obj("Go home", Exterior_HomeDoor)),
            Q("Hunt", Obj("Pay someone a visit", Jimmy, Mary, Dot, John)),
            Q("Visit the others", Obj("Check on the neighbours", Jimmy, Mary, Dot, John), Obj("Go home", Exterior_HomeDoor)),
            Q("The Basement", Obj("Open the basement", Basement)),
            Q("Ritual", Obj("Finish the ritual", QuestObjectType.RitualCircle)),
            Q("The End") };
        quests[1].finishEvent = Quest.QuestFinishEvent.Transition_To_Exterior;
        quests[1].fadeInDelay = 1f;
        quests[2].objectives[0].allowAnyOrder = true;
        quests[2].finishEvent = Quest.QuestFinishEvent.Transition_To_Bed;
        quests[2].incrementStageIndex = quests[2].fadeTextMessage = true;
        quests[3].objectives[0].condition = Quest.Objective.ObjectiveCondition.OR;
        quests[3].givePlayerBat = quests[3].incrementRedness = true;
        quests[4].objectives[0].allowAnyOrder = true;
        quests[4].finishEvent = Quest.QuestFinishEvent.Transition_To_BasementHallway;
        quests[4].incrementStageIndex = quests[4].incrementRedness = true;
        quests[5].finishEvent = Quest.QuestFinishEvent.Transition_To_Basement;
        quests[5].incrementStageIndex = quests[5].incrementRedness = true;
        quests[6].givePlayerLeg = true;
        player.GetComponent<ObjectiveHandler>().quests = quests;
    }

    static T Put<T>(string name, Transform parent, float x, float y, float z) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // An interactable box at eye height, 2 units from a spawn toward the given yaw.
    static T Item<T>(QuestObjectType type, Vector3 spawn, float yaw) where T : Interactable
    {
        var p = spawn + Vector3.up + Quaternion.Euler(0, yaw, 0) * new Vector3(0, 0, 2);
        var item = Put<T>(type == None ? typeof(T).Name : type.ToString(), null, p.x, p.y, p.z);
        if (item is QuestObject q) q.type = type;
        item.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.8f;
        return item;
    }

    // A humming lamp or a whispering altar loops and plays once enabled; other sources wait to be played.
    static AudioSource Source(Component owner, AudioClip clip = null, bool loop = false)
    {
        var s = owner.gameObject.AddComponent<AudioSource>();
        s.playOnAwake = s.loop = loop;
        s.clip = clip;
        return s;
    }

    // A neighbour's door; the face looks out of the house 2 units behind it, so the dialog's pull
    // leaves the player on the spawn. The house has a texture to decay and parts to swap on death.
    static MeshRenderer NeighbourDoor(QuestObjectType type, Vector3 street, float yaw)
    {
        var n = Item<Neighbour>(type, street, yaw);
        n.transform.rotation = Quaternion.Euler(0, yaw, 0);
        Set(n, "anim", n.gameObject.AddComponent<Animator>());
        Set(n, "source", Source(n));
        var face = Put<Transform>("Face", n.transform, 0, 0.6f, 2);
        face.localRotation = Quaternion.Euler(0, 180, 0);
        Set(n, "lookTarget", face);
        var house = Put<MeshRenderer>(type + "House", n.transform, 0, 1, 4);
        house.sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = type + "House" };
        house.sharedMaterial.SetTexture("_Albedo", new Texture2D(4, 4) { name = "House" });
        house.sharedMaterial.SetFloat("_ShadowMinRemap", 0.4f);
        Set(n, "houseRend", house);
        Set(n, "_decayedHouse", new Texture2D(4, 4) { name = "DecayedHouse" });
        Set(n, "batSound", Clip("BatHit", 0.5f));
        Set(n, "doorKnockSound", Clip("Knock", 1f));
        Set(n, "doorOpenSound", Clip("DoorOpen", 0.5f));
        Set(n, "deathSound", Clip("Scream", 1f));
        Set(n, "_disableOnDeath", new[] { Put<Transform>("Flowers", n.transform, 0, -1, 1).gameObject });
        var boards = Put<Transform>("Boards", n.transform, 0, 0, 0).gameObject;
        boards.SetActive(false);
        Set(n, "_enableOnDeath", new[] { boards });
        return house;
    }

    static T Area<T>(string name, Vector3 at, Vector3 size) where T : Zone
    {
        var z = Put<T>(name, null, at.x, at.y, at.z);
        z.transform.localScale = size;
        return z;
    }

    // Lines in order; the last one ends the dialog.
    static Dialog Talk(string actor, params string[] lines)
    {
        var d = ScriptableObject.CreateInstance<Dialog>();
        d.voice = new[] { voice };
        d.dialog = lines.Select((l, i) => new Dialog.DialogOption { actor = actor, text = l, terminatesDialog = i == lines.Length - 1 }).ToArray();
        return d;
    }

    static Quest Q(string name, params Quest.Objective[] objectives)
    {
        var q = ScriptableObject.CreateInstance<Quest>();
        q.name = q.questName = name;
        q.objectives = objectives;
        return q;
    }

    static Quest.Objective Obj(string name, params QuestObjectType[] types) => new Quest.Objective { objectiveName = name, types = types };
}
