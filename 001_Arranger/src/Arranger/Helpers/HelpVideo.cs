using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using FloodedRenderEngine.Drawing;

namespace Arranger.Helpers
{
    class HelpVideo
    {
        public enum AnimType
        {
            MoveHand,
            DragPuzzlePiece,
            TapSelectTile,
            TapRotateTile,
            ZoomIn_Mouse,
            ZoomIn_Touch,
            Pan_Touch,
            Pan_Mouse,
        }

        public class Anim
        {
            public AnimType animType;
            public Vector2 starPosition; // In Startpunkt vor der Animation
            public Vector2 endPosition; // In Endpunkt nach der Animation
            public float startZoom; // In Startgröße vor der Animation
            public float endZoom; // In Endgröße nach der Animation
            public int tileIndex; // welches Teil bewegt wird
            public float animTime; // Zeit innerhal des Animationsaktes: 0.0=Anfang der kompletten Animation, 1.0= Ende der kompletten Animation

            private bool done;
            private Vector2 lastTileSelectionPosition;

            public string animTitle = null; // Wird angezeigt, wenn die Animation des Aktes gespielt wird
            public int animGroupIndex; // aktuelle Animation = groupIndex

            // Variablen, die momentan vom Akt angesteuert werden
            public static float handScale;
            public static Vector2[] tilePosition = new Vector2[2];
            public static Vector2 handPosition = Vector2.Zero;
            public static int[] tileRotation = new int[2];
            public static bool handTouch = false;
            public static bool showhand2 = false;
            public static bool hand2Touch = false;
            public static Vector2 hand2Position = Vector2.Zero;
            public static Vector2 panPosition = Vector2.Zero;
            public static bool showMouseWheel = false;
            public static bool showMouseRight = false;
            public static float zoom;
            public static Vector2 tileSelectionPosition;
            public static string title = null;
            public static int groupIndex;


            public Anim(int groupIndex, string title)
            {
                this.animGroupIndex = groupIndex;
                this.animTitle = title;
            }

            public void Update(float elapsedTime)
            {
                // All acts write into the shared static fields below, and Draw reads only those
                // fields. Each act therefore sets everything it shows on every call, and later
                // acts build on the tile positions, rotations and selection left by earlier ones.
                // firstUpdate is true only on the first call that actually moves time forward. A
                // rewind call with elapsedTime 0 never counts as first.
                bool firstUpdate = elapsedTime > 0f && animTime == 0f;

                // Time runs at twice the passed rate. HelpVideo.Update passes elapsedTime * 0.7,
                // so one act lasts 1 / (2 * 0.7) ≈ 0.71 s. animTime is clamped at 1 so the end
                // state is hit exactly and the == 1 checks in HelpVideo can fire.
                animTime = Math.Min(1f, animTime + elapsedTime * 2f);

                // Variablen Initialisieren (werden im Akt ggfls gesetzt)
                showhand2 = false;
                // These flags are reset on every call, so the second hand, wheel, right button and
                // zoom show only while an act that sets them is running. zoom falls back to 1 once
                // a zoom act is over.
                showMouseWheel = false;
                showMouseRight = false;
                zoom = 1f;

                if (animTitle != title)
                    title = animTitle;

                if (groupIndex != animGroupIndex)
                    groupIndex = animGroupIndex;

                switch (animType)
                {
                    // Hand bewegt sich
                    case AnimType.MoveHand:
                        handPosition = Vector2.Lerp(starPosition, endPosition, animTime);
                        break;

                    // Puzzleteil wird bewegt
                    case AnimType.DragPuzzlePiece:
                        // The selection marker is saved on the first real frame. Later frames
                        // overwrite tileSelectionPosition, and a rewind has to restore the value
                        // from before this act.
                        if (firstUpdate) // Jeder Akt wird im oberen Aufruf von Update 2x hintereinander aufgerufen -> erster Aufruf elapedTime=0 zwei Zeile drüber, zweiter mit elapedTime >0 setzen wir die lastTileSelectionPosition
                            lastTileSelectionPosition = tileSelectionPosition;

                        handPosition = Vector2.Lerp(starPosition, endPosition, animTime);
                        tilePosition[tileIndex] = handPosition;
                        tileSelectionPosition = handPosition;
                        handTouch = animTime < 1; // Grau machen
                        // Only a rewind (HelpVideo resets animTime to 0 and calls Update(0))
                        // reaches this line. The marker then goes back to where it was before the
                        // drag.
                        if (animTime == 0 && elapsedTime == 0) // Wenn wir am Anfang der Animation sind und es kein Elapstime gibt
                            tileSelectionPosition = lastTileSelectionPosition; // dann den alten Selection Marker wieder herstellen (kommt vor, wenn das Teiles des aktuellen Akts nicht am anfang in den Host hoel)

                        break;

                    // Puzzleteil wird gedreht
                    case AnimType.TapRotateTile:
                        // The hand shows as pressed only in the middle fifth of the act, between
                        // 0.4 and 0.6.
                        handTouch = animTime > 0.4f && animTime < 0.6f;
                        // tileRotation counts quarter turns, because Draw multiplies it by
                        // PiOver2. done makes the turn happen once per act even though animTime
                        // stays above 0.6 for many frames. Two rotate acts on tile 1 take it from
                        // -2 to 0.
                        if (!done && animTime > 0.6f)
                        {
                            tileRotation[tileIndex]++;
                            done = true;
                        }
                        else if (done && elapsedTime == 0 && animTime == 0)
                        {
                            tileRotation[tileIndex]--;
                            done = false;
                        }
                        break;
                    // Puzzleteil wird selektiert
                    case AnimType.TapSelectTile:
                        handTouch = animTime > 0.4f && animTime < 0.6f;
                        // Selection works like rotation: it is applied once after 0.6. The
                        // previous marker position is kept so a rewind can restore it.
                        if (!done && animTime > 0.6f)
                        {
                            lastTileSelectionPosition = tileSelectionPosition;
                            tileSelectionPosition = starPosition;
                            done = true;
                        }

                        else if (done && elapsedTime == 0 && animTime == 0)
                        {
                            tileSelectionPosition = lastTileSelectionPosition;
                            done = false;
                        }
                        break;
                    // Zoom mit Mausrad rein zoomen
                    case AnimType.ZoomIn_Mouse:
                        showMouseWheel = true;
                        zoom = MathHelper.Lerp(startZoom, endZoom, animTime);
                        break;
                    // Zoom mit Touch Finger rein zoomen
                    case AnimType.ZoomIn_Touch:
                        showhand2 = true;
                        // Zoom is interpolated directly, so 1 to 1.3 grows the scene and 1.3 to 1
                        // shrinks it back. Draw multiplies tile and card sizes by this value.
                        zoom = MathHelper.Lerp(startZoom, endZoom, animTime); // startZoom > endZom -> rein zoomen
                        handTouch = animTime < 1;
                        hand2Touch = handTouch;
                        handPosition = Vector2.Lerp(starPosition, endPosition, animTime);
                        // The second hand mirrors the first across the vertical centre line. A
                        // hand moving from (50,-50) to (100,-50) gives a second hand moving from
                        // (-50,-50) to (-100,-50), which looks like a pinch spreading apart.
                        hand2Position = Vector2.Lerp(new Vector2(-starPosition.X, starPosition.Y), new Vector2(-endPosition.X, endPosition.Y), animTime);
                        break;
                    // Mit Touch Finger den Puzzle verschieben
                    case AnimType.Pan_Touch:
                        showhand2 = true;
                        handTouch = animTime < 1;
                        hand2Touch = handTouch;
                        panPosition = Vector2.Lerp(starPosition, endPosition, animTime);
                        // Both fingers sit 50 units either side of the pan point and 50 units
                        // above it, so they move together with the panned card.
                        handPosition = new Vector2(panPosition.X + 50, panPosition.Y - 50);
                        hand2Position = new Vector2(panPosition.X - 50, panPosition.Y - 50);
                        break;
                    // Mit Mausrechtetaste den Puzzle verschieben
                    case AnimType.Pan_Mouse:
                        showMouseRight = true;
                        handPosition = Vector2.Lerp(starPosition, endPosition, animTime);
                        // With the mouse, the card follows the single hand exactly.
                        panPosition = handPosition;
                        handTouch = animTime < 1;

                        break;
                }
            }
        }

        /// <summary>
        /// Index of the act being played. A value equal to animList.Count means all acts are
        /// finished and the overlay fades out.
        /// </summary>
        int animListIndex = 0; // Welche Anim gerade dran ist
        float waitTime = 0f;
        /// <summary>
        /// Waiting time before the first act of each group, while the title fades in.
        /// </summary>
        float waitBeforeTime_max = 0.9f; // Wartezeit pro Anim (ist auch die Wartezeit, die man sich ansehen kann mit den Buttons "weiter/zurück"),
        /// <summary>
        /// Waiting time after the last act of a group, while the title fades out, before the next
        /// group starts.
        /// </summary>
        float waitAfterTime_max = 0.5f; // was bei den nicht sichtbaren ist (am Ende der Gruppe wird es benutzt)
        List<Anim> animList;
        public bool IsDone = false;
        /// <summary>
        /// Fades in and out at 1 per second. Input and animation run only while it is exactly 1.
        /// </summary>
        float alpha = 0f; // Hintergrunddunklung, alpha des Titel und der Rahmen
        public Vector2 Position; // Mitte des Sceens
        Rectangle cardEdge_CornerTexture; // Ecke
        Rectangle cardEdge_LineTexture; // Seitenlinie
        Rectangle selectionTexture; // Selektions Marker, wenn man den Puzzle am anfang selektieren muss
        Rectangle handTexture;
        Rectangle scrollwheelTexture;
        Rectangle mouserightTexture;
        Rectangle[] puzzlepieceTexture;
        Rectangle nextBtnRectangle;
        bool nextBtnPressed;
        int maxGroupIndex;
        private bool showNextBtn;
        /// <summary>
        /// Because this is constant false, the back-and-replay branch in Update is never entered,
        /// and the overlay always moves forward to the next act.
        /// </summary>
        const bool useNextBtn = false;
        float titleAlpha;

        public HelpVideo()
        {
            // Centre of the screen. Every hand and tile offset below is measured from here in
            // unscaled units.
            Position = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f);

            IsDone = false;
            alpha = 0f;

            // Tile offsets from the screen centre, in unscaled units. The y values are positive
            // below the centre, negative above.
            Vector2 tileStartPosition1 = new Vector2(-50, 110);
            Vector2 tileStartPosition2 = new Vector2(50, 110);
            Vector2 tileEndPosition1 = new Vector2(50, -100);
            Vector2 tileEndPosition1_2 = new Vector2(50, 0);
            Vector2 tileEndPosition2 = new Vector2(-50, -100);
            Vector2 tileEndPosition2_1 = new Vector2(50, -100); // Teil 1 an Stelle vom Teil 2
            Vector2 tileEndPosition2_2 = new Vector2(-50, 0); // Teil 2 links umgedreht

            // Initialisierung der Variablen
            Anim.handPosition = Vector2.Zero;
            Anim.handScale = 1f;
            Anim.panPosition = Vector2.Zero;
            // There are four tiles, and their index matches puzzlepieceTexture. Tiles 2 and 3
            // already start at their final places.
            Anim.tilePosition = new Vector2[] { tileStartPosition1, tileStartPosition2, tileEndPosition1, tileEndPosition1_2 };
            Anim.handTouch = false;
            // The starting rotations, in quarter turns: -1 is a quarter turn back and -2 a half
            // turn. Later rotate acts count up from these values.
            Anim.tileRotation = new int[] { -1, -2, 0, 0 };
            // X == -1 marks "no selection shown" for Draw. Any real marker position therefore
            // needs an X other than -1.
            Anim.tileSelectionPosition = new Vector2(-1);
            Anim.zoom = 1f;
            Anim.showhand2 = false;
            Anim.showMouseWheel = false;
            Anim.showMouseRight = false;
            Anim.groupIndex = 1;
            Anim.title = "";
            titleAlpha = 0f;


            animListIndex = 0;

            // Texte des Hilfemenü
            string helpMove = null;
            string helpRotate = null;
            string helpSelect = null;
            string helpTouch = null;
            string helpMouse = null;


            // The help texts are null here, so this branch always runs and both waits become 0.3
            // s.
            if (helpMove == null || helpMove.Length < 2)
            {
                waitBeforeTime_max = 0.3f; // TEST
                waitAfterTime_max = 0.3f; // TEST
            }

            // Starting with the full wait makes the first group's title fade in before any act
            // runs.
            waitTime = waitBeforeTime_max;

            animList = new List<Anim>();

            // Acts with the same group index play as one block under one title. The fade-in wait
            // happens only before the first act of a block, and the fade-out wait only after its
            // last act.
            maxGroupIndex = 1;

            // Es gibt immer 4 Puzzleteile (manchmal verszten sie sich nur). Tile 1 und Tile 2 werden per default herausgefunden und in den Editor gelegt,
            // Tile 3 und Tile 4 sind noch außerhalb den Editors und müssen erst in den Editor gelegt werden.
            // Animationsschritte:
            // 1. Hand geht Standard-Startposition
            // 2. Puzzle Teil 1 wird auf den Editor Platz gezogen
            // 3. Hand bewegt sich zum Puzzle Teil zwei
            // 4. Puzzle Teil 2 wird auf den Editor Platz gezogen
            // 5. Puzzle Teil 1 wird 2x gedreht   
            // 6. Falls man die Puzzleteile am Anfang selectieren muss: Hand bewegt sich von der letzten Position des Puzzleteils zum Anfang
            // 7. Falls man die Puzzleteile am Anfang selectieren muss: Puzzle Teil wird markiert, wenn Puzzleteil 1 nicht mehr selektiert werden muss, wird er auf den Puzzle Platz gesetzt
            // 8. Puzzle Teil 2 wird 1x gedrecht und auf den Puzzle Platz gesetzt

            // 1.
            animList.Add(new Anim(maxGroupIndex, helpMove)
            {
                animType = AnimType.MoveHand,
                starPosition = Vector2.Zero,
                endPosition = tileStartPosition1,
            });

            // 2.
            animList.Add(new Anim(maxGroupIndex, helpMove)
            {
                animType = AnimType.DragPuzzlePiece,
                starPosition = tileStartPosition1,
                endPosition = tileEndPosition2,
                tileIndex = 0
            });

            // 3.
            animList.Add(new Anim(maxGroupIndex, helpMove)
            {
                animType = AnimType.MoveHand,
                starPosition = tileEndPosition2,
                endPosition = tileStartPosition2,
            });

            // 4.
            animList.Add(new Anim(maxGroupIndex, helpMove)
            {
                animType = AnimType.DragPuzzlePiece,
                starPosition = tileStartPosition2,
                endPosition = tileEndPosition2_2,
                tileIndex = 1,
            });


            // 5.
            maxGroupIndex++;
            // Group 2 has two taps that turn tile 1 from -2 to 0 quarter turns.
            animList.Add(new Anim(maxGroupIndex, helpRotate)
            {
                animType = AnimType.TapRotateTile,
                starPosition = tileEndPosition2_2,
                tileIndex = 1
            });

            animList.Add(new Anim(maxGroupIndex, helpRotate)
            {
                animType = AnimType.TapRotateTile,
                starPosition = tileEndPosition2_2,
                tileIndex = 1
            });

            // 6.
            if (GameSettings.Global.Controls_RequireTilesToBeSelected) // Falls man die Teile selektieren muss
            {
                // Group 3 is only built when tiles must be selected first. It moves the hand to
                // tile 0 and then marks it.
                maxGroupIndex++;
                animList.Add(new Anim(maxGroupIndex, helpSelect)
                {
                    animType = AnimType.MoveHand,
                    starPosition = tileEndPosition2_2,
                    endPosition = tileEndPosition2
                });

                // 7.
                animList.Add(new Anim(maxGroupIndex, helpSelect)
                {
                    animType = AnimType.TapSelectTile,
                    starPosition = tileEndPosition2
                });

                // The following rotation of tile 0 goes into a group of its own, so the selection
                // title fades out before it starts.
                maxGroupIndex++; // damit sich zwischen den nächsten Aktionen (wenn nicht mehr selektiert werden muss) den Titel nicht ändert

                animList.Add(new Anim(maxGroupIndex, helpRotate)
                {
                    animType = AnimType.TapRotateTile,
                    starPosition = tileEndPosition2_1,
                    tileIndex = 0
                });
            }


            // 8.
            maxGroupIndex++;
            // Zoom gets its own group. The two acts zoom to 1.3 and back to 1, so the scene ends
            // the group at its normal size.
            if (GameSettings.Global.useTouchScreen)
            {
                animList.Add(new Anim(maxGroupIndex, helpTouch)
                {
                    animType = AnimType.ZoomIn_Touch,
                    starPosition = new Vector2(50, -50),
                    endPosition = new Vector2(100, -50),
                    startZoom = 1f,
                    endZoom = 1.3f
                });

                animList.Add(new Anim(maxGroupIndex, helpTouch)
                {
                    animType = AnimType.ZoomIn_Touch,
                    starPosition = new Vector2(100, -50),
                    endPosition = new Vector2(50, -50),
                    startZoom = 1.3f,
                    endZoom = 1.0f
                });
            }
            else
            {
                animList.Add(new Anim(maxGroupIndex, helpMouse)
                {
                    animType = AnimType.ZoomIn_Mouse,
                    starPosition = new Vector2(0, 0),
                    startZoom = 1f,
                    endZoom = 1.3f
                });

                animList.Add(new Anim(maxGroupIndex, helpMouse)
                {
                    animType = AnimType.ZoomIn_Mouse,
                    starPosition = new Vector2(0, 0),
                    startZoom = 1.3f,
                    endZoom = 1.0f
                });
            }

            // 9.
            if (!GameSettings.Global.Controls_RequireTilesToBeSelected) // wenn man nicht die Teile selektieren muss, dann wird dieser Schritt die Group 7 sein, also nicht incrementiert
            {
                // Pan is only added when selection is not required. The group count therefore
                // depends on both settings.
                maxGroupIndex++;

                if (GameSettings.Global.useTouchScreen)
                {
                    animList.Add(new Anim(maxGroupIndex, helpTouch)
                    {
                        animType = AnimType.Pan_Touch,
                        starPosition = new Vector2(0, 0),
                        endPosition = new Vector2(50, 0)
                    });

                    animList.Add(new Anim(maxGroupIndex, helpTouch)
                    {
                        animType = AnimType.Pan_Touch,
                        starPosition = new Vector2(50, 0),
                        endPosition = new Vector2(0, 0)
                    });
                }
                else
                {
                    animList.Add(new Anim(maxGroupIndex, helpMouse)
                    {
                        animType = AnimType.Pan_Mouse,
                        starPosition = new Vector2(0, 0),
                        endPosition = new Vector2(50, 0)
                    });

                    animList.Add(new Anim(maxGroupIndex, helpMouse)
                    {
                        animType = AnimType.Pan_Mouse,
                        starPosition = new Vector2(50, 0),
                        endPosition = new Vector2(0, 0)
                    });
                }
            }

            cardEdge_CornerTexture = GameSettings.Global.MenuMaterial.GetTileByName("cardEdge_Corner").SourceRectangle;
            cardEdge_LineTexture = GameSettings.Global.MenuMaterial.GetTileByName("cardEdge_Line").SourceRectangle;
            selectionTexture = GameSettings.Global.MenuMaterial.GetTileByName("CardLibrary_Mark").SourceRectangle;
            handTexture = GameSettings.Global.MenuMaterial.GetTileByName("help_hand").SourceRectangle;
            scrollwheelTexture = GameSettings.Global.MenuMaterial.GetTileByName("help_scrollwheel").SourceRectangle;
            mouserightTexture = GameSettings.Global.MenuMaterial.GetTileByName("help_mouseright").SourceRectangle;

            // Das Puzzle-Teil aus helppuzzle.png hat keine 1:1 Seitenverhältnis, deswegen berechnen wir es hier
            puzzlepieceTexture = new Rectangle[4];
            Rectangle helpPuzzleTexture = GameSettings.Global.MenuMaterial.GetTileByName("help_puzzle").SourceRectangle;
            puzzlepieceTexture[0] = new Rectangle(helpPuzzleTexture.X, helpPuzzleTexture.Y, (int)(helpPuzzleTexture.Width * 0.5f), (int)(helpPuzzleTexture.Height * 0.5f));
            puzzlepieceTexture[1] = new Rectangle(helpPuzzleTexture.X, helpPuzzleTexture.Y + (int)(helpPuzzleTexture.Height * 0.5f), (int)(helpPuzzleTexture.Width * 0.5f), (int)(helpPuzzleTexture.Height * 0.5f));
            puzzlepieceTexture[2] = new Rectangle(helpPuzzleTexture.X + (int)(helpPuzzleTexture.Width * 0.5f), helpPuzzleTexture.Y, (int)(helpPuzzleTexture.Width * 0.5f), (int)(helpPuzzleTexture.Height * 0.5f));
            puzzlepieceTexture[3] = new Rectangle(helpPuzzleTexture.X + (int)(helpPuzzleTexture.Width * 0.5f), helpPuzzleTexture.Y + (int)(helpPuzzleTexture.Height * 0.5f), (int)(helpPuzzleTexture.Width * 0.5f), (int)(helpPuzzleTexture.Height * 0.5f));

        }

        public void FinishUp()
        {
            // Setting the index past the end makes Update fade the overlay out and then set
            // IsDone.
            animListIndex = animList.Count;
        }

        public void HandleInput(InputState input)
        {
            if (IsDone)
                return;

            if (input.IsNewButtonRelease(Buttons.Back)) // Zurück-Taste beendet die Hilfe
            {
                FinishUp();
            }


            nextBtnPressed = false;
            // Taps are ignored while the overlay is still fading in or out.
            if (alpha == 1f)
            {
                if (input.NewTap || input.IsMouseDown())
                {
                    if (SharedClasses.InputHelper.ClickedOnObject(input.NewTap ? input.TapPosition : input.GetMousePosition(), nextBtnRectangle))
                    {
                        if (input.NewTap) // neuer Tap
                        {
                            // After skipping, the next group starts with its full waiting time and
                            // title fade-in.
                            waitTime = waitBeforeTime_max;

                            if (animListIndex < animList.Count)
                            {
                                int currentGroup = Anim.groupIndex; // aktuelle Gruppe
                                // Skipping jumps every remaining act of the current group to its
                                // end state. animTime = 1 with a non-zero step leaves firstUpdate
                                // false and still applies the rotation or selection past 0.6. The
                                // loop stops at the first act of the next group or at the end of
                                // the list.
                                for (int i = animListIndex; i < animList.Count; i++)
                                {
                                    animList[i].animTime = 1f;
                                    animList[i].Update(0.016f);
                                    animListIndex++;

                                    if (animListIndex >= animList.Count) // Alle Akte sind abeglaufen
                                        break;

                                    if (currentGroup != animList[animListIndex].animGroupIndex) // Nächste GruppeN=> breaken
                                        break;
                                }
                            }
                        }
                        else
                            nextBtnPressed = true;
                    }
                }
            }

        }

        public void Update(float elapsedTime)
        {
            if (IsDone) // Aufruf im Ende des Zyklus (Animation ist durch, IsDone = true), es gibt nichts zum Updaten
                return;

            if (animListIndex < animList.Count) // Es gibt noch zu updatende Animationen
            {
                // The overlay fades in over one second before the first act starts.
                alpha = Math.Min(1f, alpha + elapsedTime);

                if (alpha == 1) // Erst wenn die Haupt-Ansicht da ist (alpha=1 nach x amount of time), fängt die Animation an
                {
                    if (animList[animListIndex].animTime < 1) // 1 mal auszuführen, falls animTime =Null wird alle 1/16 Sekunde ausgeführt
                    {
                        // A new act waits here only while waitTime is positive. Inside a group the
                        // wait was already used up by the first act, so later acts start at once.
                        if (animList[animListIndex].animTime == 0 && waitTime > 0)  // Erster Aufruf wenn Alpha 1 und animTime =0
                        {
                            // Neuer Titel
                            if (Anim.title != animList[animListIndex].animTitle) // shif für nur einmal für alle Akte sichtbarer Titel
                                Anim.title = animList[animListIndex].animTitle;

                            // The title fades in twice as fast as the overlay, in half a second.
                            titleAlpha = Math.Min(1, titleAlpha + elapsedTime * 2);

                            // Wartezeit für die Darstellung des Shiftes
                            waitTime -= elapsedTime;
                        }
                        else // Jeder andere Aufruf da alpha=1 und animTime=0 = 0 ist
                        {
                            // Darstellung des Shiftes
                            animList[animListIndex].Update(elapsedTime * 0.7f);
                        }

                        if (!useNextBtn) // Falls der Zurück Button entfernt werden würde
                        {
                            // On the frame the last act of a group finishes, the wait is set to
                            // the after-wait. The block below counts it down.
                            if (animList[animListIndex].animTime == 1) // Eine Animation ist beendet
                            {//  animListIndex < animList.Count-1 damit man eine letze Eine Animation hat (Man kann nicht mehr zurück)
                                // Falls diese Animation nicht zur gleichen 'Group' der Animation gehört, dann lasse sie entsprechend lange sichtbar
                                if (animListIndex >= animList.Count - 1 || animList[animListIndex + 1].animGroupIndex != Anim.groupIndex)
                                    waitTime = waitAfterTime_max;
                            }
                        }

                    }
                    // This runs on every frame after the act ends. Acts that are not the last of
                    // their group move on at once; the last one waits, fades the title out and
                    // then moves on.
                    if (animList[animListIndex].animTime == 1) // Eine Animation ist beendet
                    {
                        if (animList.Count <= animListIndex + 1 || animList[animListIndex + 1].animGroupIndex != Anim.groupIndex) // Ist die aktuele Animation die letzte ihre Group?
                        {
                            waitTime -= elapsedTime;
                            titleAlpha = Math.Max(0, titleAlpha - elapsedTime * 2);

                            if (waitTime < 0) // ist die Zeit des letzten Tutorials der Group Abgelaufen?
                            {
                                waitTime = waitBeforeTime_max;

                                if (showNextBtn) // Back Knopf an
                                {
                                    // Die Animationen sind li früh fertig, wenn man noch eine Zurückblenden will -> Wir setzen sie wieder auf 0 und zwar
                                    for (int i = animListIndex; i >= 0; i--)
                                    {// die animList alle in die vorher ihre Group gehört, auf 0 setzen
                                        if (animList[i].animGroupIndex != Anim.groupIndex)
                                            break;

                                        animListIndex = i; // Wird in den letzten Index gespeichert (existierende Animation in der diese Group gehört)
                                        animList[animListIndex].animTime = 0;
                                        animList[animListIndex].Update(0);
                                    }
                                }
                                else
                                    animListIndex++; // Normal einfach weiter machen
                            }
                        }
                        else
                        {
                            animListIndex++;
                        }
                    }
                }
            }
            else
            {
                // The overlay fades out over one second once every act has run. IsDone becomes
                // true only when alpha reaches 0.
                alpha = Math.Max(0f, alpha - elapsedTime);
                if (alpha == 0) // Ausblenden (der Hilfe) fertig? Wenn es fertig ist, dann zerstören
                    IsDone = true;
            }
        }

        public void Draw(float elapsedTime)
        {
            if (IsDone)
                return;

            // The flag is cleared on every frame and nothing in this class sets it again.
            showNextBtn = false;

            float scale = GameSettings.Global.MenuScale; // immer auf der Mitte berechnet
            DrawingManager.DrawFilledRectangle(
                DrawingLayers.HUD,
                new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y),
                Color.Black * 0.7f * alpha,
                true,
                DrawingBlendingType.AlphaBlend);

            float zoomScale = scale * Anim.zoom;
            // Recomputed every frame so the overlay stays centred if the screen resolution
            // changes.
            Position = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f);
            // Group-Card
            Vector2 handPanPosition = new Vector2(Position.X + Anim.panPosition.X * scale, Position.Y + (Anim.panPosition.Y * zoomScale)); // Panposition ist nur zur Darstellung da, werden in den Tiles unten gesetzt mit zoom
            // The card is 200 by 200 zoomed units, offset 100 to the left and 150 upward from the
            // pan point. At zoom 1.3 and scale 1 it is 260 by 260 pixels.
            Rectangle groupCard = new Rectangle((int)(handPanPosition.X - (100 * zoomScale)), (int)(handPanPosition.Y - (150f * zoomScale)),
                                                (int)(200f * zoomScale), (int)(200f * zoomScale));
            DrawingManager.DrawFilledRectangle(DrawingLayers.HUD, groupCard, Color.White * alpha, true, DrawingBlendingType.AlphaBlend);

            // Ecken
            DrawingManager.DrawOnLayer(
                new DrawRequest(
                    GameSettings.Global.MenuMaterial.Texture,
                    new Vector2(groupCard.X, groupCard.Y),
                    true,
                    cardEdge_CornerTexture,
                    MathHelper.PiOver2 * 0,
                    Vector2.One * zoomScale,
                    new Vector2(0.5f),
                    true,
                    Color.White * alpha,
                    false),
                DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            // The same corner image is used four times, turned by quarter turns: top left 0, top
            // right 1, bottom right 2, bottom left 3.
            DrawingManager.DrawOnLayer(
                new DrawRequest(
                    GameSettings.Global.MenuMaterial.Texture,
                    new Vector2(groupCard.Right, groupCard.Y),
                    true,
                    cardEdge_CornerTexture,
                    MathHelper.PiOver2 * 1,
                    Vector2.One * zoomScale,
                    new Vector2(0.5f),
                    true,
                    Color.White * alpha,
                    false),
                DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(
                new DrawRequest(
                    GameSettings.Global.MenuMaterial.Texture,
                    new Vector2(groupCard.X, groupCard.Bottom),
                    true,
                    cardEdge_CornerTexture,
                    MathHelper.PiOver2 * 3,
                    Vector2.One * zoomScale,
                    new Vector2(0.5f),
                    true,
                    Color.White * alpha,
                    false),
                DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(
                new DrawRequest(
                    GameSettings.Global.MenuMaterial.Texture,
                    new Vector2(groupCard.Right, groupCard.Bottom),
                    true,
                    cardEdge_CornerTexture,
                    MathHelper.PiOver2 * 2,
                    Vector2.One * zoomScale,
                    new Vector2(0.5f),
                    true,
                    Color.White * alpha,
                    false),
                DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            // Strecken
            DrawingManager.DrawOnLayer(
                new DrawRequest(
                    GameSettings.Global.MenuMaterial.Texture,
                    new Vector2(groupCard.X + (groupCard.Width * 0.5f), groupCard.Y),
                    true,
                    cardEdge_LineTexture,
                    MathHelper.PiOver2 * 0,
                    new Vector2(groupCard.Width - (cardEdge_CornerTexture.Width * zoomScale), 1 * zoomScale),
                    new Vector2(0.5f),
                    true,
                    Color.White * alpha,
                    false),
                DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(
                new DrawRequest(
                    GameSettings.Global.MenuMaterial.Texture,
                    new Vector2(groupCard.X, groupCard.Y + (groupCard.Height * 0.5f)),
                    true,
                    cardEdge_LineTexture,
                    MathHelper.PiOver2 * 3,
                    new Vector2(groupCard.Height - (cardEdge_CornerTexture.Height * zoomScale), 1 * zoomScale),
                    new Vector2(0.5f),
                    true,
                    Color.White * alpha,
                    false),
                DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(
                new DrawRequest(
                    GameSettings.Global.MenuMaterial.Texture,
                    new Vector2(groupCard.X + (groupCard.Width * 0.5f), groupCard.Bottom),
                    true,
                    cardEdge_LineTexture,
                    MathHelper.PiOver2 * 2,
                    new Vector2(groupCard.Width - (cardEdge_CornerTexture.Width * zoomScale), 1 * zoomScale),
                    new Vector2(0.5f),
                    true,
                    Color.White * alpha,
                    false),
                DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            DrawingManager.DrawOnLayer(
                new DrawRequest(
                    GameSettings.Global.MenuMaterial.Texture,
                    new Vector2(groupCard.Right, groupCard.Y + (groupCard.Height * 0.5f)),
                    true,
                    cardEdge_LineTexture,
                    MathHelper.PiOver2 * 1,
                    new Vector2(groupCard.Height - (cardEdge_CornerTexture.Height * zoomScale), 1 * zoomScale),
                    new Vector2(0.5f),
                    true,
                    Color.White * alpha,
                    false),
                DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);

            // TILES
            for (int i = Anim.tilePosition.Length - 1; i >= 0; i--)
            {
                DrawingManager.DrawOnLayer(
                    new DrawRequest(
                        GameSettings.Global.MenuMaterial.Texture,
                        handPanPosition + (Anim.tilePosition[i] * zoomScale),
                        true,
                        puzzlepieceTexture[i],
                        MathHelper.PiOver2 * Anim.tileRotation[i],
                        new Vector2(zoomScale),
                        new Vector2(puzzlepieceTexture[i].Width * 0.5f, puzzlepieceTexture[i].Height * 0.5f),
                        false,
                        Color.White * alpha,
                        false),
                    DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            }

            // The sentinel -1 set in the constructor hides the marker until a select act places
            // it.
            if (Anim.tileSelectionPosition.X != -1f)//Selection Mark, falls man die Teile erst selektieren muss
            {
                DrawingManager.DrawOnLayer(
                    new DrawRequest(
                        GameSettings.Global.MenuMaterial.Texture,
                        handPanPosition + (Anim.tileSelectionPosition * zoomScale),
                        true,
                        selectionTexture,
                        0f,
                        new Vector2(zoomScale * 0.7f),
                        new Vector2(selectionTexture.Width * 0.5f, selectionTexture.Height * 0.5f),
                        false,
                        Color.White * alpha,
                        false),
                    DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            }

            // Hand
            DrawingManager.DrawOnLayer(
                 new DrawRequest(
                     GameSettings.Global.MenuMaterial.Texture,
                     Position + Anim.handPosition * scale, // Ist einer der Zwei Hände, nur nicht gezoomt, weil man es so designiet hatte
                     true,
                     handTexture,
                     0f,
                     new Vector2(Anim.handTouch ? scale * 0.9f : scale), // verkleinern, wenn mit Hand gedrückt wird
                     Vector2.Zero,
                     false,
                     Anim.handTouch ? Color.DarkGray * alpha : Color.White * alpha, // White=normal, DarkGray=wenn Key gedrückt wird
                     false),
                DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);

            if (Anim.showhand2)
            {
                DrawingManager.DrawOnLayer(
                     new DrawRequest(
                         GameSettings.Global.MenuMaterial.Texture,
                         Position + Anim.hand2Position * scale,
                         true,
                         handTexture,
                         0f,
                         new Vector2(Anim.hand2Touch ? scale * 0.9f : scale), // verkleinern, wenn mit Hand gedrückt wird
                         Vector2.Zero,
                         false,
                         Anim.hand2Touch ? Color.DarkGray * alpha : Color.White * alpha, // White=normal, DarkGray=wenn Key gedrückt wird
                         true),
                    DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            }

            // Mouse Wheel
            if (Anim.showMouseWheel)
            {
                DrawingManager.DrawOnLayer(
                     new DrawRequest(
                         GameSettings.Global.MenuMaterial.Texture,
                         Position,
                         true,
                         scrollwheelTexture,
                         0f,
                         new Vector2(scale),
                         Vector2.Zero,
                         false,
                         Color.White * alpha,
                         false),
                    DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            }

            // Mouse Right
            if (Anim.showMouseRight)
            {
                DrawingManager.DrawOnLayer(
                     new DrawRequest(
                         GameSettings.Global.MenuMaterial.Texture,
                         Position,
                         true,
                         mouserightTexture,
                         0f,
                         new Vector2(scale),
                         Vector2.Zero,
                         false,
                         Color.White * alpha,
                         false),
                    DrawingLayers.HUD, DrawingBlendingType.AlphaBlend);
            }

            // "Weiter"-Button
            Vector2 backBtnScale = new Vector2(scale * 0.5f);

            // SHIFT-TITLE
            if (Anim.title != null && animListIndex >= 0 && animListIndex < animList.Count)
            {
                Vector2 titlePos = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, groupCard.Bottom + (40f * scale)); 
                // The first group's title sits 130 units below the card instead of 40.
                if (animList[animListIndex].animGroupIndex == 1)
                    titlePos = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, groupCard.Bottom + (130f * scale));


                    // The title is centred on titlePos using half its measured size. Its opacity
                    // is the overlay alpha times titleAlpha.
                    DrawingManager.DrawOnLayer(
                           new DrawRequest(
                           ArrangerGame.screenManager.Font,
                           Anim.title,
                           titlePos,
                           ArrangerGame.screenManager.Font.MeasureString(Anim.title) * 0.5f,
                           false,
                           true,
                           0,
                           backBtnScale,
                           Color.White * alpha * titleAlpha),
                       DrawingLayers.HUD,
                       DrawingBlendingType.AlphaBlend);
                

            }
        }
    }
}
