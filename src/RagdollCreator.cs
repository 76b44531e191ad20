/*
 * Builds a ragdoll from a humanoid Animator's skeleton. CreateRagdoll looks up the bones through
 * Animator.GetBoneTransform and adds a CharacterJoint to each bone but the pelvis. It then gives
 * each bone's Rigidbody the same drag and angular drag, and finally connects every joint to the
 * body of the bone above it, with the pelvis as root. Bones, bodies and joints are kept in public
 * static fields, so they describe the most recent call. The feet may be missing; every other bone
 * is dereferenced without a check.
 */
using UnityEngine;

public static class RagdollCreator
{
    /// <summary>
    /// Set by each CreateRagdoll call; GetBoneTransform returns null for a bone the avatar does not
    /// map.
    /// </summary>
    public static Transform pelvis,
        leftHip,
        leftKnee,
        rightHip,
        rightKnee,
        leftArm,
        leftElbow,
        rightArm,
        rightElbow,
        chest,
        head,
        neck,
        leftFoot,
        rightFoot,
        leftHand,
        rightHand;

    public static void CreateRagdoll(Animator anim)
    {
        pelvis = anim.GetBoneTransform(HumanBodyBones.Hips);
        leftHip = anim.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        leftKnee = anim.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
        rightHip = anim.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        rightKnee = anim.GetBoneTransform(HumanBodyBones.RightLowerLeg);
        leftArm = anim.GetBoneTransform(HumanBodyBones.LeftUpperArm);
        leftElbow = anim.GetBoneTransform(HumanBodyBones.LeftLowerArm);
        rightArm = anim.GetBoneTransform(HumanBodyBones.RightUpperArm);
        rightElbow = anim.GetBoneTransform(HumanBodyBones.RightLowerArm);
        chest = anim.GetBoneTransform(HumanBodyBones.UpperChest);
        neck = anim.GetBoneTransform(HumanBodyBones.Neck);
        head = anim.GetBoneTransform(HumanBodyBones.Head);
        leftFoot = anim.GetBoneTransform(HumanBodyBones.LeftFoot);
        rightFoot = anim.GetBoneTransform(HumanBodyBones.RightFoot);
        leftHand = anim.GetBoneTransform(HumanBodyBones.LeftHand);
        rightHand = anim.GetBoneTransform(HumanBodyBones.RightHand);

        // UpperChest is optional in a humanoid avatar, so this falls back to Chest; with neither,
        // the AddComponent call on chest below throws.
        if (chest == null)
        {
            chest = anim.GetBoneTransform(HumanBodyBones.Chest);
        }

        // Each call adds new joints rather than reusing any already on the bones. The pelvis is
        // the root and gets no joint.
        cj_leftHip = leftHip.gameObject.AddComponent<CharacterJoint>();
        cj_leftKnee = leftKnee.gameObject.AddComponent<CharacterJoint>();
        cj_rightHip = rightHip.gameObject.AddComponent<CharacterJoint>();
        cj_rightKnee = rightKnee.gameObject.AddComponent<CharacterJoint>();
        cj_leftArm = leftArm.gameObject.AddComponent<CharacterJoint>();
        cj_leftElbow = leftElbow.gameObject.AddComponent<CharacterJoint>();
        cj_rightArm = rightArm.gameObject.AddComponent<CharacterJoint>();
        cj_rightElbow = rightElbow.gameObject.AddComponent<CharacterJoint>();
        cj_chest = chest.gameObject.AddComponent<CharacterJoint>();
        cj_head = head.gameObject.AddComponent<CharacterJoint>();
        cj_neck = neck.gameObject.AddComponent<CharacterJoint>();
        // The feet are the only bones allowed to be absent; without them the chain ends at the
        // knees.
        if (leftFoot != null)
            cj_leftFoot = leftFoot.gameObject.AddComponent<CharacterJoint>();
        if (rightFoot != null)
            cj_rightFoot = rightFoot.gameObject.AddComponent<CharacterJoint>();
        cj_leftHand = leftHand.gameObject.AddComponent<CharacterJoint>();
        cj_rightHand = rightHand.gameObject.AddComponent<CharacterJoint>();

        // Adding a joint also adds a Rigidbody when the object has none, because joints require
        // one, so these lookups find a body on every jointed bone. The pelvis gets no joint, so it
        // must already carry its own Rigidbody or the drag settings below throw.
        rb_head = head.GetComponent<Rigidbody>();
        rb_neck = neck.GetComponent<Rigidbody>();
        rb_chest = chest.GetComponent<Rigidbody>();
        rb_pelvis = pelvis.GetComponent<Rigidbody>();
        rb_leftArm = leftArm.GetComponent<Rigidbody>();
        rb_leftElbow = leftElbow.GetComponent<Rigidbody>();
        rb_leftHand = leftHand.GetComponent<Rigidbody>();
        rb_rightArm = rightArm.GetComponent<Rigidbody>();
        rb_rightElbow = rightElbow.GetComponent<Rigidbody>();
        rb_rightHand = rightHand.GetComponent<Rigidbody>();
        rb_leftHip = leftHip.GetComponent<Rigidbody>();
        rb_leftKnee = leftKnee.GetComponent<Rigidbody>();
        if (leftFoot != null)
            rb_leftFoot = leftFoot.GetComponent<Rigidbody>();
        rb_rightHip = rightHip.GetComponent<Rigidbody>();
        rb_rightKnee = rightKnee.GetComponent<Rigidbody>();
        if (rightFoot != null)
            rb_rightFoot = rightFoot.GetComponent<Rigidbody>();


        // All segments get equal linear and angular damping of 0.05, so no limb moves more freely
        // than another.
        rb_head.drag = 0.05f;
        rb_neck.drag = 0.05f;
        rb_chest.drag = 0.05f;
        rb_pelvis.drag = 0.05f;
        rb_leftArm.drag = 0.05f;
        rb_leftElbow.drag = 0.05f;
        rb_leftHand.drag = 0.05f;
        rb_rightArm.drag = 0.05f;
        rb_rightElbow.drag = 0.05f;
        rb_rightHand.drag = 0.05f;
        rb_leftHip.drag = 0.05f;
        rb_leftKnee.drag = 0.05f;
        if (rb_leftFoot != null)
            rb_leftFoot.drag = 0.05f;
        rb_rightHip.drag = 0.05f;
        rb_rightKnee.drag = 0.05f;
        if (rb_rightFoot != null)
            rb_rightFoot.drag = 0.05f;

        rb_head.angularDrag = 0.05f;
        rb_neck.angularDrag = 0.05f;
        rb_chest.angularDrag = 0.05f;
        rb_pelvis.angularDrag = 0.05f;
        rb_leftArm.angularDrag = 0.05f;
        rb_leftElbow.angularDrag = 0.05f;
        rb_leftHand.angularDrag = 0.05f;
        rb_rightArm.angularDrag = 0.05f;
        rb_rightElbow.angularDrag = 0.05f;
        rb_rightHand.angularDrag = 0.05f;
        rb_leftHip.angularDrag = 0.05f;
        rb_leftKnee.angularDrag = 0.05f;
        if (rb_leftFoot != null)
            rb_leftFoot.angularDrag = 0.05f;
        rb_rightHip.angularDrag = 0.05f;
        rb_rightKnee.angularDrag = 0.05f;
        if (rb_rightFoot != null)
            rb_rightFoot.angularDrag = 0.05f;

        // Each joint sits on the child bone and names its parent's body. This gives the tree
        // pelvis to chest to neck to head, chest to upper arm to lower arm to hand, and pelvis to
        // upper leg to lower leg to foot. Limits and axes stay at CharacterJoint defaults. Because
        // the chest links straight to the pelvis, any spine bones between them are not part of the
        // chain.
        cj_head.connectedBody = rb_neck;
        cj_neck.connectedBody = rb_chest;
        cj_chest.connectedBody = rb_pelvis;
        cj_leftArm.connectedBody = rb_chest;
        cj_leftElbow.connectedBody = rb_leftArm;
        cj_leftHand.connectedBody = rb_leftElbow;
        cj_rightArm.connectedBody = rb_chest;
        cj_rightElbow.connectedBody = rb_rightArm;
        cj_rightHand.connectedBody = rb_rightElbow;
        cj_leftHip.connectedBody = rb_pelvis;
        cj_leftKnee.connectedBody = rb_leftHip;
        if (leftFoot != null)
            cj_leftFoot.connectedBody = rb_leftKnee;
        cj_rightHip.connectedBody = rb_pelvis;
        cj_rightKnee.connectedBody = rb_rightHip;
        if (rightFoot != null)
            cj_rightFoot.connectedBody = rb_rightKnee;
    }

    /// <summary>
    /// Bodies found on the bones by the last call, including those created along with its joints.
    /// </summary>
    public static Rigidbody rb_pelvis,
        rb_leftHip,
        rb_leftKnee,
        rb_rightHip,
        rb_rightKnee,
        rb_leftArm,
        rb_leftElbow,
        rb_rightArm,
        rb_rightElbow,
        rb_chest,
        rb_head,
        rb_neck,
        rb_leftFoot,
        rb_rightFoot,
        rb_leftHand,
        rb_rightHand;

    /// <summary>
    /// Joints added by the last call to the bones they are named after.
    /// </summary>
    public static CharacterJoint cj_pelvis,
        cj_leftHip,
        cj_leftKnee,
        cj_rightHip,
        cj_rightKnee,
        cj_leftArm,
        cj_leftElbow,
        cj_rightArm,
        cj_rightElbow,
        cj_chest,
        cj_head,
        cj_neck,
        cj_leftFoot,
        cj_rightFoot,
        cj_leftHand,
        cj_rightHand;
}
