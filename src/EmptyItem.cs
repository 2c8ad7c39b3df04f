/*
 * A held item with no description and no saved state. Its icon depends on whether its socket is
 * the primary hand, so the socket must be set before GetIcon.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public class EmptyItem : HeldItem {

  public Sprite iconPrimary;
  public Sprite iconSecondary;

  public override void BuildItemDescription(List<object> description) {
    return;
  }
  
  public override void WriteItemState(Stream stream) {

  }

  public override void ReadItemState(Stream stream) {

  }

  public override Sprite GetIcon() {
    if(socket.primaryItem) {
      return iconPrimary;
    }
    return iconSecondary;
  }

}
