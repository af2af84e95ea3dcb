/*
 * Shows a loading spinner for as long as at least one request is open, counting requests so that
 * nested callers balance out.
 */
using UnityEngine;

public class SpinnerController : Singleton<SpinnerController>
{
    public bool Active
    {
        get
        {
            return this._ActiveCount > 0;
        }
    }
    public void SetActive(bool active, bool showCopyright = false)
    {
        // Two true calls and then one false call leave a count of 1, so the spinner stays up.
        // Extra false calls stop at 0.
        this._ActiveCount = Mathf.Clamp(this._ActiveCount + (active ? 1 : -1), 0, int.MaxValue);
        this.Container.transform.rotation = Quaternion.identity;
        this.Container.SetActive(this.Active);
        if (showCopyright && active)
        {
            this.CopyrightNotice.SetActive(true);
            return;
        }
        this.CopyrightNotice.SetActive(false);
    }
    private void Update()
    {
        if (this.Spinner.activeInHierarchy)
        {
            this.Spinner.transform.Rotate(0f, 0f, 30f * Time.deltaTime);
        }
    }
    public GameObject Container;
    public GameObject CopyrightNotice;
    public GameObject Spinner;
    private int _ActiveCount;
}
