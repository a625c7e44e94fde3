/*
 * Runs an expedition-guessing round for the beacons in the current scene. Pressing the button
 * toggles a picking mode in which each mouse press bound to the finish action records one
 * destination. Once there are as many destinations as Beacon nodes, it scores the guesses, pauses
 * the tree, shows the outcome labels, reveals the SignalMap and stores the result in wonLevel. A
 * later mouse or key event then loads the next level or reloads this one. UpdateVisuals keeps the
 * label and marker nodes in step with Active, ExpeditionDests and wonLevel, and _Process moves a
 * cursor marker to the mouse.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

public partial class ExpeditionButton : Button {
    private bool Active = false;
    /// <summary>
    /// Picks that arrive within 0.25 s of this time are ignored.
    /// </summary>
    private DateTime ButtonPressTime;
    /// <summary>
    /// Start of the 0.3 s guard before input may leave the result screen.
    /// </summary>
    private DateTime OutcomeTime;
    /// <summary>
    /// Null while the round is undecided. Once set, it hides the cursor marker and lets the next
    /// mouse or key event change the scene.
    /// </summary>
    private bool? wonLevel = null;
    private List<Vector2> ExpeditionDests = new List<Vector2>();
    /// <summary>
    /// Kept index-aligned with ExpeditionDests, so marker i sits at destination i.
    /// </summary>
    private List<Node2D> ExpeditionMarkers = new List<Node2D>();

    /// <summary>
    /// Created once and then only shown or hidden, never freed here.
    /// </summary>
    private Node2D CurrentExpeditionMarker;

    /// <summary>
    /// Used both as the hit distance in pixels and to size the markers.
    /// </summary>
    const float EXPEDITION_RADIUS = 25;

    public override void _Ready() {
        base._Ready();

        // The SceneTree outlives scene changes, so without this a level loaded after an outcome
        // would start paused.
        this.GetTree().Paused = false;
        this.Pressed += OnPressed;
        // Always mode keeps _Input and _Process running while the tree is paused after an outcome,
        // which is how the proceed input is still read.
        this.ProcessMode = ProcessModeEnum.Always;
    }

    private void OnPressed() {
        this.Active = !this.Active;
        this.ButtonPressTime = DateTime.Now;

        // Each press starts a fresh list, so toggling the button off and on again drops any picks
        // already made; turning the mode off frees their markers in UpdateVisuals.
        this.ExpeditionDests = new List<Vector2>();

        UpdateVisuals();
    }

    private void UpdateVisuals() {
        var beacons = Util.FindChildrenByType<Beacon>(this.GetTree().CurrentScene).ToArray();
        var expeditionLabel = Util.FindChildByName<Label>(this.GetTree().CurrentScene, "ExpeditionLabel");
        expeditionLabel.Visible = this.Active;
        // With 2 beacons and 1 pick, the text reads "send expeditions" and "1/2 expedition". With
        // 1 beacon it reads "send an expedition".
        expeditionLabel.Text = $"Left click to send {(beacons.Length == 1 ? "an " : "")}expedition{(beacons.Length > 1 ? "s" : "")} to where you think the beacon is\nYou have selected the destination for {this.ExpeditionDests.Count}/{beacons.Length} expedition{(this.ExpeditionDests.Count != 1 ? "s" : "")}.\nEscape to cancel";

        if (this.Active) {
            for (int i = 0; i < this.ExpeditionDests.Count; i++) {
                // Only indices past the existing markers get new nodes, so repeated calls add
                // markers just for the newest destinations.
                if (i >= ExpeditionMarkers.Count) {
                    var scene = GD.Load<PackedScene>("res://actors/ExpeditionMarker.tscn");
                    Node2D instance = scene.Instantiate<Node2D>();

                    this.GetTree().CurrentScene.AddChild(instance);
                    instance.GlobalPosition = ExpeditionDests[i];
                    // The scale is EXPEDITION_RADIUS * 2 / 256 on each axis, which is 50 / 256 ≈
                    // 0.195 for a radius of 25.
                    instance.Scale = (Vector2.One / 256) * EXPEDITION_RADIUS * 2;
                    ExpeditionMarkers.Add(instance);
                }
            }

            if (CurrentExpeditionMarker == null) {
                var scene = GD.Load<PackedScene>("res://actors/ExpeditionMarker.tscn");
                Node2D instance = scene.Instantiate<Node2D>();

                this.GetTree().CurrentScene.AddChild(instance);
                instance.Scale = (Vector2.One / 256) * EXPEDITION_RADIUS * 2;
                CurrentExpeditionMarker = instance;
            }

            if (this.wonLevel == null) {
                CurrentExpeditionMarker.Visible = true;
            } else {
                CurrentExpeditionMarker.Visible = false;
            }
        } else {
            // Turning the mode off frees the destination markers and clears the list, so turning
            // it on again rebuilds them from index 0.
            foreach (var instance in ExpeditionMarkers) {
                instance.QueueFree();
            }
            ExpeditionMarkers.Clear();
            if (CurrentExpeditionMarker != null) {
                CurrentExpeditionMarker.Visible = false;
            }
        }
    }

    public override void _Input(InputEvent @event) {
        base._Input(@event);

        // Cancel leaves ExpeditionDests as it is; the next button press replaces the list anyway.
        if (@event.IsActionPressed("cancel_expedition")) {
            this.Active = false;
            UpdateVisuals();
        }

        if (Active) {
            if ((DateTime.Now - ButtonPressTime).TotalSeconds > 0.25) {
                if (@event is InputEventMouseButton mouseButton && @event.IsActionPressed("finish_sending_expedition")) {
                    GD.Print($"Sending expedition to {mouseButton.Position}");
                    this.ExpeditionDests.Add(mouseButton.Position);
                    UpdateVisuals();
                    // The round ends only when the pick count exactly equals the beacon count, and
                    // each accepted click adds one pick.
                    if (this.ExpeditionDests.Count == Util.FindChildrenByType<Beacon>(this.GetTree().CurrentScene).Count()) {
                        var beacons = Util.FindChildrenByType<Beacon>(this.GetTree().CurrentScene).ToArray();
                        // A beacon counts once if any destination lies within EXPEDITION_RADIUS of
                        // it, so two picks on the same beacon can't make up for a missed one.
                        var successfulExpeditions = beacons.Count(beacon => this.ExpeditionDests.Any(it => beacon.GlobalPosition.DistanceTo(it) < EXPEDITION_RADIUS));
                        GD.Print($"successfulExpeditions={successfulExpeditions} beacons.Length={beacons.Length}");

                        var outcomeLabel = Util.FindChildByName<Label>(this.GetTree().CurrentScene, "OutcomeLabel");
                        outcomeLabel.Visible = true;
                        // Pausing freezes nodes with the default process mode, while this button
                        // keeps handling input.
                        this.GetTree().Paused = true;
                        var proceedLabel = Util.FindChildByName<Label>(this.GetTree().CurrentScene, "ProceedLabel");
                        proceedLabel.Visible = true;
                        this.OutcomeTime = DateTime.Now;
                        var signalMap = Util.FindChildByType<SignalMap>(this.GetTree().CurrentScene);
                        signalMap.RevealMap();

                        // Winning needs one expedition to each beacon.
                        if (successfulExpeditions >= beacons.Length) {
                            GD.Print("You win the level!");
                            outcomeLabel.Text = "Expedition" + (beacons.Length > 1 ? "s" : "") + " Successful!";
                            wonLevel = true;
                        } else {
                            GD.Print("You lose the level!");
                            outcomeLabel.Text = "Expedition" + (beacons.Length > 1 ? "s" : "") + " Failed!";
                            wonLevel = false;
                        }

                        // Because wonLevel is set now, this call hides the cursor marker.
                        UpdateVisuals();
                    }
                }
            }
        }

        if (this.wonLevel != null) {
            if ((DateTime.Now - this.OutcomeTime).TotalSeconds > 0.3) {
                if (@event is InputEventMouseButton || @event is InputEventKey) {
                    if (this.wonLevel.GetValueOrDefault()) {
                        // A NextLevel set on the Level node takes priority over the numbered
                        // sequence.
                        var maybeNext = Util.FindChildByType<Level>(this.GetTree().Root).NextLevel;
                        if (maybeNext == null) {
                            var completedLevelNum = int.Parse(
                                Regex.Match(
                                    this.GetTree().CurrentScene.SceneFilePath,
                                    @"Level(\d+)\.tscn$"
                                ).Groups[1].Value
                            );
                            var nextLevelScene = $"res://maps/Level{completedLevelNum + 1}.tscn";
                            GD.Print($"Go to next level {nextLevelScene}");
                            this.GetTree().ChangeSceneToFile(nextLevelScene);
                        } else {
                            GD.Print($"Go to next hardcoded level {maybeNext}");
                            this.GetTree().ChangeSceneToFile(maybeNext);
                        }
                    } else if (this.wonLevel == false) {
                        GD.Print($"Reloading level, loading {this.GetTree().CurrentScene.SceneFilePath}");
                        // A loss replays the same scene file from scratch, which also discards
                        // every pick and marker.
                        this.GetTree().ChangeSceneToFile(this.GetTree().CurrentScene.SceneFilePath);
                    }
                }
            }
        }
    }

    public override void _Process(double delta) {
        base._Process(delta);
        if (CurrentExpeditionMarker != null) {
            // This runs every frame, even while the tree is paused, so the cursor marker tracks
            // the mouse in viewport coordinates.
            CurrentExpeditionMarker.GlobalPosition = this.GetViewport().GetMousePosition();
        }
    }
}
