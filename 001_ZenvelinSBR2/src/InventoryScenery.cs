using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Zenvelin.SBR2
{
    public class InventoryScenery : MonoBehaviour
    {
        public GameObject CameraHolder;

        public BikeAndCharacterInventoryScenery BikeAndCharacter;

        public GameObject[] Terrains;

        public GameObject FrontWheel;

        public GameObject BackWheel;

        public float Speed;

        protected Vector3 CamPosClose = new Vector3(0, 0.72f, -1.89f);
        protected Vector3 CamPosFar = new Vector3(-0.29f, 1.88f, -5.09f);

        // Default position is far away behind the "screen" and above the garage door.
        // During intro animations the camera will be just close to the final camera 
        // position and will then be tweened into the destination. To make this happen
        // we have these puffers.
        protected Vector3 CamPosIntroDelta = new Vector3(0, 0.50f, -1.50f);

        protected Tween camPosTween;
        protected bool isCamPosClose = false;

        protected bool play = false;

        public bool Play 
        {
            get => play;
            set 
            {
                play = value;
                // The camera is only active while the scene plays, so setting Play false also
                // hides the showroom view.
                CameraHolder.SetActive(value);
            }
        }

        protected float distance;
        protected int index;

        public void Start()
        {
            // Index 1 is the piece the bike must pass next before the piece behind it gets moved
            // ahead.
            index = 1;
            // Terrains[0] and Terrains[1] must be laid out side by side along x; twice their spacing
            // is the step each piece jumps when it is recycled.
            distance = Terrains[1].transform.position.x - Terrains[0].transform.position.x;
        }

        public void Update()
        {
            if (Play)
            {
                float motion = Time.deltaTime * Speed;

                BikeAndCharacter.transform.Translate(new Vector3(motion, 0, 0));

                // For each unit the bike moves, the wheels turn by PI radians backwards, e.g.
                // motion 0.5 gives about -1.57 rad, about -90 degrees.
                float angle = Mathf.PI * -motion;

                FrontWheel.transform.Rotate(Vector3.forward, Mathf.Rad2Deg * angle);
                BackWheel.transform.Rotate(Vector3.forward, Mathf.Rad2Deg * angle);

                // Once the bike passes the origin of the piece ahead, the other piece is moved two
                // spacings forward, so two pieces loop forever. The check runs once per frame, so a
                // frame moving more than one spacing would leave the bike beyond both pieces.
                if (BikeAndCharacter.transform.position.x > Terrains[index].transform.position.x)
                {
                    if (index == 1)
                    {
                        Terrains[0].transform.Translate(new Vector3(2 * distance, 0, 0));
                        index = 0;
                    } else
                    {
                        Terrains[1].transform.Translate(new Vector3(2 * distance, 0, 0));
                        index = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the visual appearances of mechanics to the given items.
        /// E.g. for a paint item the color will be enabled and set.
        /// Warning: If the item is a ItemQuality.Stock than it's visual will be
        ///          reset first.
        ///          
        ///          "Enabled" turns the effect on or off.
        /// </summary>
        public void MatchMechanicsToItems(List<Item> items, bool enabled)
        {
            BikeAndCharacter.BikeBase.MatchMechanicsToItems(this, items, enabled);
        }

        public bool IsCameraPositionClose()
        {
            return isCamPosClose;
        }

        public void SetCameraPositionTo(bool closeUp, bool immediate = false)
        {
            isCamPosClose = closeUp;
            // Any running move is stopped first so a new target does not race an older tween on
            // the same transform.
            Zenvelin.Helpers.Tweening.UtilsDoTween.KillIfActive(camPosTween);

            if(immediate)
            {
                CameraHolder.transform.localPosition = (closeUp ? CamPosClose : CamPosFar);
            } 
            else
            {
                // The move takes 0.7 seconds with InOutQuad easing, and the handle is kept so the
                // next call can stop it.
                camPosTween = CameraHolder.transform.DOLocalMove(closeUp ? CamPosClose : CamPosFar, 0.7f).SetEase(Ease.InOutQuad);
            }
        }

        public void SetCameraPositionIntro()
        {
            // The camera starts offset from its current close or far target and then tweens in,
            // e.g. far gives a start of (-0.29, 2.38, -6.59).
            CameraHolder.transform.localPosition = (isCamPosClose ? CamPosClose : CamPosFar) + CamPosIntroDelta;

            SetCameraPositionTo(isCamPosClose, immediate: false);
        }

    }
}
