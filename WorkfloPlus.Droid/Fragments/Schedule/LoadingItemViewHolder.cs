/*
 * Placeholder row that finds its shimmer layout once at construction and starts the shimmer
 * animation each time it is bound.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Supercharge;

namespace WorkfloPlus.Droid.Fragments.Schedule
{
    public class LoadingItemViewHolder : RecyclerView.ViewHolder
    {
        readonly ShimmerLayout _shimmer;

        public LoadingItemViewHolder(View itemView) : base(itemView)
        {
            _shimmer = itemView.FindViewById<ShimmerLayout>(Resource.Id.shimmerLayout);
        }

        public void Setup()
        {
            _shimmer.StartShimmerAnimation();
        }
    }
}
